/*
 * Keeps one group localization row in step with this object. Any PropertyChanged re-saves it as an
 * update, and save and remove each build a fresh database model from the current Id, Culture,
 * Caption, Description and SourceId.
 */
using System;
using System.Threading.Tasks;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.Models
{
    //Represents a category group localization
    public class CategoryGroupLocalization : CategorizationLocalization
    {
        public CategoryGroupLocalization(Guid id, string sourceId, string culture, string caption, string description) : base(id, sourceId, culture, caption, description)
        {
            // Subscribed last, so the values passed to the constructor are not written by
            // construction alone.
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
        /// A new model is built on every call, so it carries the values as they are at that moment.
        /// </summary>
        private CategoryGroupLocalizationDatabaseModel GenerateCategoryLocalizationDatabaseModel()
        {
            return new CategoryGroupLocalizationDatabaseModel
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
