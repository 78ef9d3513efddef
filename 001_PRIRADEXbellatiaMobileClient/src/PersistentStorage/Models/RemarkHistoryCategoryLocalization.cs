/*
 * A localized caption for a history category, linked to it by CategoryHistoryId, with the id and
 * culture held by the Localization base. Changing a property re-saves the whole record as an
 * update. Save and remove both send a database model built from the current values.
 */
using PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Interfaces;
using System;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.Models
{
    [Preserve(AllMembers = true)]
    public class RemarkHistoryCategoryLocalization : Localization, IDatabaseObject
    {
        private Guid _categoryHistoryId;
        private string _caption;

        public Guid CategoryHistoryId
        {
            get => _categoryHistoryId;
            set => NotifyIf(_categoryHistoryId != value, () => _categoryHistoryId = value);
        }

        public string Caption
        {
            get => _caption;
            // Strings compare by value, so only different text, or a switch to or from null,
            // counts as a change.
            set => NotifyIf(_caption != value, () => _caption = value);
        }

        public RemarkHistoryCategoryLocalization(Guid id, Guid categoryHistoryId, string culture, string caption)
            : base(id, culture)
        {
            _categoryHistoryId = categoryHistoryId;
            _caption = caption;
            // Hooked after the fields are set, so construction itself does not write to the
            // database.
            PropertyChanged += async (sender, args) => await SaveToDatabase(isNew: false);
        }

        public async Task SaveToDatabase(bool isNew)
        {
            // The database is resolved on each call, so the row goes to whichever database is
            // current at that time.
            await DatabaseFactory.CurrentDatabase().SaveAsync(GenerateDatabaseModel(), isNew);
        }

        public async Task RemoveFromDatabase()
        {
            await DatabaseFactory.CurrentDatabase().RemoveAsync(GenerateDatabaseModel());
        }

        private RemarkHistoryCategoryLocalizationDatabaseModel GenerateDatabaseModel()
        {
            return new RemarkHistoryCategoryLocalizationDatabaseModel()
            {
                Id = Id,
                Caption = Caption,
                Culture = Culture,
                CategoryHistoryId = CategoryHistoryId
            };
        }
    }
}
