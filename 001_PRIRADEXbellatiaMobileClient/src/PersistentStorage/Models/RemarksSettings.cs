/*
 * Stores a registration's remarks settings, here a single history expiration offset, and writes
 * them to the database itself. The constructor sets the fields without notifications and then
 * hooks PropertyChanged, so every later change runs an update save with isNew false. Saving and
 * removal both send a model built from the current values.
 */
using System;
using System.Threading.Tasks;
using PRIRADEX.bellatia.MobileClient.Extensions;
using PRIRADEX.bellatia.MobileClient.Models;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Interfaces;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.Models
{
    public class RemarksSettings : NotifyProperty, IDatabaseObject
    {
        private Guid _registrationId;
        private int _historyExpirationOffset;

        public Guid RegistrationId
        {
            get => _registrationId;
            // Private setter, so outside the class the id is fixed by the constructor.
            private set => NotifyIf(_registrationId != value, () => _registrationId = value);
        }

        public int HistoryExpirationOffset
        {
            get => _historyExpirationOffset;
            set => NotifyIf(_historyExpirationOffset != value, () => _historyExpirationOffset = value);
        }

        public RemarksSettings(Guid registrationId, int historyExpirationOffset)
        {

            _registrationId = registrationId;
            _historyExpirationOffset = historyExpirationOffset;

            // Every notified change awaits a full save of both values, not just the one that
            // changed.
            PropertyChanged += async (sender, args) => await SaveToDatabase(false);
        }

        public async Task SaveToDatabase(bool isNew)
        {
            await DatabaseFactory.CurrentDatabase().SaveAsync(GenerateDatabaseModel(), isNew);
        }

        public async Task RemoveFromDatabase()
        {
            await DatabaseFactory.CurrentDatabase().RemoveAsync(GenerateDatabaseModel());
        }

        /// <summary>
        /// The model holds only the id and the offset. isNew is passed to SaveAsync unchanged.
        /// </summary>
        private RemarksSettingsDatabaseModel GenerateDatabaseModel()
        {
            return new RemarksSettingsDatabaseModel()
            {
                RegistrationId = _registrationId,
                HistoryExpirationOffset = _historyExpirationOffset
            };
        }
    }
}
