/*
 * Mirrors one category localization into its database row. A PropertyChanged on the object
 * triggers an update save. Save and remove both map the current Id, Culture, Caption, Description
 * and SourceId to a new database model.
 */
using System;
using System.Threading.Tasks;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.Models
{
    //Represents a category localization
    public class CategoryLocalization : CategorizationLocalization
    {
        public CategoryLocalization(Guid id, string sourceId, string culture, string caption, string description) : base(id, sourceId, culture, caption, description)
        {
            // Attached after the base constructor has set the values, so building the object does
            // not write to the database.
            PropertyChanged += async (sender, args) => await SaveToDatabase(false);
        }

        //saves this object in the database
        public async Task SaveToDatabase(bool isNew)
        {
            await DatabaseFactory.CurrentDatabase().SaveAsync(GenerateCategoryLocalizationDatabaseModel(), isNew);
        }

        //removes this object from the database
        public async Task RemoveFromDatabase()
        {
            await DatabaseFactory.CurrentDatabase().RemoveAsync(GenerateCategoryLocalizationDatabaseModel());
        }

        /// <summary>
        /// Built fresh per call from the current values; it has no conversions.
        /// </summary>
        private CategoryLocalizationDatabaseModel GenerateCategoryLocalizationDatabaseModel()
        {
            return new CategoryLocalizationDatabaseModel
            {
                Id = Id,
                Caption = Caption,
                Description = Description,
                Culture = Culture,
                SourceId = SourceId
            };
        }
    }
}
