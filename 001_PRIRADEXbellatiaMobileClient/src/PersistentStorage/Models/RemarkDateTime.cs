/*
 * Wraps a remark date/time value so that its changes are written through to the current database.
 * The base class holds the six values, and the constructor hooks PropertyChanged so a change
 * re-saves the whole record as an update. SaveToDatabase and RemoveFromDatabase both send a flat
 * database model built from the current values.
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
    public class RemarkDateTime : RemarkDateTimeBase, IDatabaseObject
    {
        public RemarkDateTime(Guid id, Guid sourceId, RemarkDateTimeSource sourceFragment, DateTime utcValue, TimeLocalization localization, bool isVisible)
            : base(id, sourceId, sourceFragment, utcValue, localization, isVisible)
        {
            // The subscription comes after the base constructor has filled the fields directly, so
            // building the object causes no save; only later property changes do.
            PropertyChanged += async (sender, args) => await SaveToDatabase(isNew: false);
        }

        public async Task SaveToDatabase(bool isNew)
        {
            // The database is looked up on every call, so the write goes to whichever database is
            // current at that moment.
            await DatabaseFactory.CurrentDatabase().SaveAsync(GenerateRemarkDateTimeDatabaseModel(), isNew);
        }

        public async Task RemoveFromDatabase()
        {
            await DatabaseFactory.CurrentDatabase().RemoveAsync(GenerateRemarkDateTimeDatabaseModel());
        }

        private RemarkDateTimeDatabaseModel GenerateRemarkDateTimeDatabaseModel()
        {
            return new RemarkDateTimeDatabaseModel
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
