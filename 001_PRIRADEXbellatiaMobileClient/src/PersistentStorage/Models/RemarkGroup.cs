/*
 * Keeps a remark group's id, customer id, licencee and registration id, and writes the whole
 * record to the current database when one of them changes. The constructor fills the fields and
 * then hooks PropertyChanged to save as an update. RemarkGroups calls SaveToDatabase with true
 * when a group is added to its dictionary. Save and remove both send a fresh database model built
 * from the fields.
 */
using PRIRADEX.bellatia.MobileClient.Models;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Interfaces;
using System;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.Models
{
    [Preserve(AllMembers = true)]
    public class RemarkGroup : NotifyProperty, IDatabaseObject
    {
        private Guid _id;
        private string _customerId;
        private string _licencee;
        private Guid _registrationId;

        public Guid Id
        {
            get => _id;
            set => NotifyIf(_id != value, () => _id = value);
        }
        public string CustomerId
        {
            get => _customerId;
            // String comparison here is by value, so assigning an equal string held in a different
            // instance is not a change. Null and empty count as different values.
            set => NotifyIf(_customerId != value, () => _customerId = value);
        }
        public string Licencee
        {
            get => _licencee;
            set => NotifyIf(_licencee != value, () => _licencee = value);
        }
        public Guid RegistrationId
        {
            get => _registrationId;
            set => NotifyIf(_registrationId != value, () => _registrationId = value);
        }

        public RemarkGroup(Guid registrationId, Guid id, string customerId, string licencee)
        {
            this._id = id;
            this._customerId = customerId;
            this._licencee = licencee;
            this._registrationId = registrationId;
            // Hooked last, after the fields are filled, so constructing a group writes nothing to
            // the database.
            PropertyChanged += async (sender, args) => await SaveToDatabase(isNew: false);
        }

        public async Task SaveToDatabase(bool isNew)
        {
            await DatabaseFactory.CurrentDatabase().SaveAsync(GenerateRemarkGroupDatabaseModel(), isNew);
        }

        public async Task RemoveFromDatabase()
        {
            await DatabaseFactory.CurrentDatabase().RemoveAsync(GenerateRemarkGroupDatabaseModel());
        }

        private RemarkGroupDatabaseModel GenerateRemarkGroupDatabaseModel()
        {
            // Built fresh on each call, so it is a snapshot of the fields at the moment of the
            // save or removal.
            return new RemarkGroupDatabaseModel
            {
                Id = this._id,
                CustomerId = this._customerId,
                Licencee = this._licencee,
                RegistrationId = this._registrationId,
            };
        }
    }
}
