/*
 * A localized reason and message for one remark, linked to it by RemarkId, with the id and culture
 * coming from the base classes. Each change re-saves the full record as an update. SaveToDatabase
 * and RemoveFromDatabase send a database model built at call time.
 */
using PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Interfaces;
using System;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.Models
{
    [Preserve(AllMembers = true)]
    public class RemarkLocalization : RemarkLocalizationBase, IDatabaseObject
    {
        private Guid _remarkId;

        public Guid RemarkId
        {
            get => _remarkId;
            set => NotifyIf(_remarkId != value, () => _remarkId = value);
        }

        public RemarkLocalization(Guid id, Guid remarkId, string culture, string reason, string message)
            : base(id, culture, reason, message)
        {
            _remarkId = remarkId;
            // Hooked after remarkId and the base fields are set, so construction triggers no save.
            // Reason and Message use the same NotifyIf path as RemarkId, so their changes reach
            // this handler as well.
            PropertyChanged += async (sender, args) => await SaveToDatabase(isNew: false);
        }

        public async Task SaveToDatabase(bool isNew)
        {
            await DatabaseFactory.CurrentDatabase().SaveAsync(GenerateRemarkLocalizationDatabaseModel(), isNew);
        }

        public async Task RemoveFromDatabase()
        {
            await DatabaseFactory.CurrentDatabase().RemoveAsync(GenerateRemarkLocalizationDatabaseModel());
        }

        private RemarkLocalizationDatabaseModel GenerateRemarkLocalizationDatabaseModel()
        {
            return new RemarkLocalizationDatabaseModel
            {
                Id = this.Id,
                RemarkId = this._remarkId,
                Culture = this.Culture,
                Reason = this.Reason,
                Message = this.Message,
            };
        }
    }
}
