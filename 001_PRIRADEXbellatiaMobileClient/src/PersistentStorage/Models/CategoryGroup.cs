/*
 * Mirrors a category group and its tree of localizations, categories and nested groups into the
 * database. Writes happen in two ways. Any PropertyChanged on the group re-saves its whole subtree
 * as an update. Once AddEventHandler has run, adds, updates and removals in the three child
 * dictionaries write or delete just that child. SaveToDatabase writes the children before the
 * group row, while RemoveFromDatabase deletes the group row first and then recurses into the
 * children.
 */
using System;
using System.Threading.Tasks;
using PRIRADEX.bellatia.MobileClient.Categories.Models;
using PRIRADEX.bellatia.MobileClient.Models;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.Models
{
    //Represents a category group belonging to a registration
    public class CategoryGroup : Categorization
    {
        private ConcurrentObservableDictionary<Guid, CategoryGroupLocalization> _localizations;

        //Localizations in different languages  for this group
        public ConcurrentObservableDictionary<Guid, CategoryGroupLocalization> Localizations
        {
            get
            {
                return _localizations;
            }
            set
            {
                // A new dictionary does not inherit the handlers that AddEventHandler attached,
                // because they stay on the old instance. Call RemoveEventHandler before the swap
                // and AddEventHandler after it, so that localization changes keep being persisted.
                NotifyIf(_localizations != value, () => _localizations = value);
            }
        }

        /// <summary>
        /// Categories and SubGroups are get-only, so the handlers attached to them stay on the same
        /// instances for the object's lifetime.
        /// </summary>
        public ConcurrentObservableDictionary<string, Category> Categories { get; }

        public ConcurrentObservableDictionary<string, CategoryGroup> SubGroups { get; }

        public CategoryGroup(string id, Guid registrationId, string parentId, DateTime createdOn, DateTime updatedOn) : base(id, registrationId, parentId, createdOn, updatedOn, CategorizationType.CategoryGroup)
        {
            _localizations = new ConcurrentObservableDictionary<Guid, CategoryGroupLocalization>();
            Categories = new ConcurrentObservableDictionary<string, Category>();
            SubGroups = new ConcurrentObservableDictionary<string, CategoryGroup>();
            // This is subscribed after the collections are built, so construction alone writes
            // nothing. After that, each PropertyChanged calls SaveToDatabase(false), which
            // rewrites every descendant as well as the group row.
            PropertyChanged += async (sender, args) => await SaveToDatabase(false);
        }

        //adds event handler for child collections
        public void AddEventHandler()
        {
            // Each += adds another subscription even if one is already attached. Calling this
            // twice makes every child add or change write twice, so pair each call with one
            // RemoveEventHandler.
            Localizations.ItemAdded += Localizations_ItemAdded;
            Localizations.ItemUpdated += Localizations_ItemUpdated;
            Localizations.ItemRemoved += Localizations_ItemRemoved;
            SubGroups.ItemAdded += CategoryGroups_ItemAdded;
            SubGroups.ItemUpdated += CategoryGroups_ItemUpdated;
            SubGroups.ItemRemoved += CategoryGroups_ItemRemoved;
            Categories.ItemAdded += Categories_ItemAdded;
            Categories.ItemUpdated += Categories_ItemUpdated;
            Categories.ItemRemoved += Categories_ItemRemoved;
        }

        //removes event handler for child collections
        public void RemoveEventHandler()
        {
            // Each -= drops one matching subscription; if none is attached it does nothing.
            Localizations.ItemAdded -= Localizations_ItemAdded;
            Localizations.ItemUpdated -= Localizations_ItemUpdated;
            Localizations.ItemRemoved -= Localizations_ItemRemoved;
            SubGroups.ItemAdded -= CategoryGroups_ItemAdded;
            SubGroups.ItemUpdated -= CategoryGroups_ItemUpdated;
            SubGroups.ItemRemoved -= CategoryGroups_ItemRemoved;
            Categories.ItemAdded -= Categories_ItemAdded;
            Categories.ItemUpdated -= Categories_ItemUpdated;
            Categories.ItemRemoved -= Categories_ItemRemoved;
        }

        //saves this object in the database
        public override async Task SaveToDatabase(bool isNew)
        {
            // Children are awaited one at a time with the group's own isNew flag, so a first save
            // inserts every descendant too. Example: two localizations, one subgroup holding one
            // category, and three categories give 2 + 2 + 3 writes before the group row, eight
            // writes in all.
            foreach (var localization in Localizations)
            {
                await localization.Value.SaveToDatabase(isNew);
            }

            foreach (var group in SubGroups)
            {
                await group.Value.SaveToDatabase(isNew);
            }

            foreach (var category in Categories)
            {
                await category.Value.SaveToDatabase(isNew);
            }

            await DatabaseFactory.CurrentDatabase().SaveAsync(GenerateCategoryGroupDatabaseModel(), isNew);
        }

        //removes this object from the database
        public override async Task RemoveFromDatabase()
        {
            // The group row is deleted first, then every child, which is the reverse of the save
            // order. The in-memory dictionaries are left untouched.
            await DatabaseFactory.CurrentDatabase().RemoveAsync(GenerateCategoryGroupDatabaseModel());

            foreach (var localization in Localizations)
            {
                await localization.Value.RemoveFromDatabase();
            }

            foreach (var group in SubGroups)
            {
                await group.Value.RemoveFromDatabase();
            }

            foreach (var category in Categories)
            {
                await category.Value.RemoveFromDatabase();
            }
        }

        /**
         * Event handler
         */
        private async void Localizations_ItemAdded(object sender, CategoryGroupLocalization localization)
        {
            // These handlers are async void, so the dictionary raising the event does not wait for
            // the write to finish. Added items are saved with isNew true, updated ones with false.
            await localization.SaveToDatabase(true);
        }

        private async void Localizations_ItemUpdated(object sender, CategoryGroupLocalization localization)
        {
            await localization.SaveToDatabase(false);
        }

        private async void Localizations_ItemRemoved(object sender, CategoryGroupLocalization localization)
        {
            await localization.RemoveFromDatabase();
        }

        private async void Categories_ItemAdded(object sender, Category category)
        {
            await category.SaveToDatabase(true);
        }

        private async void Categories_ItemUpdated(object sender, Category category)
        {
            await category.SaveToDatabase(false);
        }

        private async void Categories_ItemRemoved(object sender, Category category)
        {
            await category.RemoveFromDatabase();
        }

        private async void CategoryGroups_ItemAdded(object sender, CategoryGroup categoryGroup)
        {
            // A nested group added here is saved with its whole subtree, because its
            // SaveToDatabase recurses. Removing it deletes that subtree the same way.
            await categoryGroup.SaveToDatabase(true);
        }

        private async void CategoryGroups_ItemUpdated(object sender, CategoryGroup categoryGroup)
        {
            await categoryGroup.SaveToDatabase(false);
        }

        private async void CategoryGroups_ItemRemoved(object sender, CategoryGroup categoryGroup)
        {
            await categoryGroup.RemoveFromDatabase();
        }

        /// <summary>
        /// Holds only the group's own scalar values; each child is written as a separate row by its
        /// own SaveToDatabase call.
        /// </summary>
        private CategoryGroupDatabaseModel GenerateCategoryGroupDatabaseModel()
        {
            return new CategoryGroupDatabaseModel
            {
                Id = Id,
                RegistrationId = RegistrationId,
                CreatedOn = CreatedOn,
                UpdatedOn = UpdatedOn,
                ParentId = ParentId
            };
        }
    }
}
