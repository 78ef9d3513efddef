/*
 * Same shape as RemarkDateTime, but persisted as a history row. The six base values are mapped
 * into a history date/time database model, and each property change re-saves the record as an
 * update.
 */
using PRIRADEX.bellatia.MobileClient.Models.Remark.Enums;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Enums;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Interfaces;
using System;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.Models
{
    [Preserve(AllMembers = true)]
    public class RemarkHistoryDateTime : RemarkDateTimeBase, IDatabaseObject
    {
        public RemarkHistoryDateTime(Guid id, Guid sourceId, RemarkDateTimeSource sourceFragment, DateTime utcValue, TimeLocalization localization, bool isVisible)
            : base(id, sourceId, sourceFragment, utcValue, localization, isVisible)
        {
            // Subscribed after the base constructor has set the fields, so creating the object
            // writes nothing.
            PropertyChanged += async (sender, args) => await SaveToDatabase(isNew: false);
        }

        public async Task SaveToDatabase(bool isNew)
        {
            await DatabaseFactory.CurrentDatabase().SaveAsync(GenerateRemarkDateTimeDatabaseModel(), isNew);
        }

        public async Task RemoveFromDatabase()
        {
            await DatabaseFactory.CurrentDatabase().RemoveAsync(GenerateRemarkDateTimeDatabaseModel());
        }

        /// <summary>
        /// SourceFragment and Localization are stored as their int values; otherwise the history
        /// model is a field-for-field copy.
        /// </summary>
        private RemarkHistoryDateTimeDatabaseModel GenerateRemarkDateTimeDatabaseModel()
        {
            return new RemarkHistoryDateTimeDatabaseModel
            {
                Id = this.Id,
                SourceId = this.SourceId,
                SourceFragment = (int)this.SourceFragment,
                UtcValue = this.UtcValue,
                IsVisible = this.IsVisible,
                Localization = (int)this.Localization
            };
        }
    }
}
