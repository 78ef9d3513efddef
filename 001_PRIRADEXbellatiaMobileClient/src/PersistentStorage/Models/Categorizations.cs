/*
 * Holds the in-memory category data in three observable dictionaries: the hierarchy of categories
 * and groups, the category subscriptions, and per-registration settings. It keeps the database in
 * step with them through item-added, updated and removed handlers. The handlers are attached only
 * by the Add*EventHandler methods, so the dictionaries must be assigned before those are called.
 * Bulk removal by registration detaches the hierarchy or subscription handlers, removes the items,
 * and reattaches the handlers. The Get methods flatten the tree into dictionaries keyed by
 * category id, recursing through group Categories and SubGroups.
 */
using PRIRADEX.bellatia.MobileClient.Categories.Models;
using PRIRADEX.bellatia.MobileClient.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.Models
{
    public class Categorizations
    {
        #region Properties
        /// <summary>
        /// Top-level entries may be either a Category or a CategoryGroup; the Get and Remove
        /// methods here tell them apart by Type or by a type test.
        /// </summary>
        public DatabaseObjectConcurrentObservableDictionary<string, Categorization> Hierarchy { get; set; }
        public DatabaseObjectConcurrentObservableDictionary<string, CategorySubscription> CategorySubscriptions { get; set; }
        public DatabaseObjectConcurrentObservableDictionary<Guid, CategorizationSetting> Settings { get; set; }
        #endregion

        #region Get Categorization Collections
        /// <summary>
        /// Flattens the hierarchy into category id → registration id. Groups contribute every
        /// category found recursively beneath them. Dictionary.Add throws ArgumentException if the
        /// same category id is reached twice, for example once at top level and once inside a
        /// group.
        /// </summary>
        public Dictionary<string, Guid> GetCategoryAndRegistrationIds()
        {
            var categoryAndRegistrationIds = new Dictionary<string, Guid>();
            foreach (var (_, categorization) in Hierarchy)
            {
                switch (categorization.Type)
                {
                    case CategorizationType.CategoryGroup:
                        foreach (var (categoryId, category) in GetCategories((CategoryGroup)categorization))
                            categoryAndRegistrationIds.Add(categoryId, category.RegistrationId);
                        break;
                    case CategorizationType.Category:
                        categoryAndRegistrationIds.Add(categorization.Id, categorization.RegistrationId);
                        break;
                    default:
                        // Any Type other than the two handled values aborts the whole flattening.
                        throw new ArgumentOutOfRangeException();
                }
            }
            return categoryAndRegistrationIds;
        }

        /// <summary>
        /// Same walk as GetCategoryAndRegistrationIds but keeps the Category objects, with the same
        /// duplicate-key and unknown-type behavior.
        /// </summary>
        public Dictionary<string, Category> GetCategories()
        {
            var categories = new Dictionary<string, Category>();
            foreach (var (_, categorization) in Hierarchy)
            {
                switch (categorization.Type)
                {
                    case CategorizationType.CategoryGroup:
                        foreach (var (categoryId, category) in GetCategories((CategoryGroup)categorization))
                            categories.Add(categoryId, category);
                        break;
                    case CategorizationType.Category:
                        categories.Add(categorization.Id, (Category)categorization);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            return categories;
        }

        /// <summary>
        /// Collects a group's direct categories, keyed by their Id, and then those of every
        /// subgroup, at any depth. For example, a group with category A and a subgroup holding B
        /// yields {A, B}.
        /// </summary>
        private Dictionary<string, Category> GetCategories(CategoryGroup categoryGroup)
        {
            var localCategories = new Dictionary<string, Category>();
            foreach (var (_, category) in categoryGroup.Categories)
                localCategories.Add(category.Id, category);
            foreach (var (_, subGroup) in categoryGroup.SubGroups)
                foreach (var (subCategoryId, subCategory) in GetCategories(subGroup))
                    localCategories.Add(subCategoryId, subCategory);

            return localCategories;
        }
        #endregion

        #region Event Handler
        /// <summary>
        /// Subscribes to whatever dictionary Hierarchy currently holds, so it throws if Hierarchy
        /// is null. Calling it twice attaches each handler twice, and every change is then written
        /// twice.
        /// </summary>
        public void AddHierarchyEventHandler()
        {
            Hierarchy.ItemAdded += Hierarchy_ItemAdded;
            Hierarchy.ItemUpdated += Hierarchy_ItemUpdated;
            Hierarchy.ItemRemoved += Hierarchy_ItemRemoved;
        }

        public void AddCategorySubscriptionsEventHandler()
        {
            CategorySubscriptions.ItemAdded += CategorySubscriptions_ItemAdded;
            CategorySubscriptions.ItemUpdated += CategorySubscriptions_ItemUpdated;
            CategorySubscriptions.ItemRemoved += CategorySubscriptions_ItemRemoved;
        }

        public void AddSettingsEventHandler()
        {
            Settings.ItemAdded += Settings_ItemAdded;
            Settings.ItemUpdated += Settings_ItemUpdated;
            Settings.ItemRemoved += Settings_ItemRemoved;
        }

        public void RemoveHierarchyEventHandler()
        {
            Hierarchy.ItemAdded -= Hierarchy_ItemAdded;
            Hierarchy.ItemUpdated -= Hierarchy_ItemUpdated;
            Hierarchy.ItemRemoved -= Hierarchy_ItemRemoved;
        }

        public void RemoveCategorySubscriptionsEventHandler()
        {
            CategorySubscriptions.ItemAdded -= CategorySubscriptions_ItemAdded;
            CategorySubscriptions.ItemUpdated -= CategorySubscriptions_ItemUpdated;
            CategorySubscriptions.ItemRemoved -= CategorySubscriptions_ItemRemoved;
        }

        public void RemoveSettingsEventHandler()
        {
            Settings.ItemAdded -= Settings_ItemAdded;
            Settings.ItemUpdated -= Settings_ItemUpdated;
            Settings.ItemRemoved -= Settings_ItemRemoved;
        }
        #endregion

        #region Remove Categorization Collections
        /// <summary>
        /// Snapshots matching top-level entries with ToList first, so removing from Hierarchy does
        /// not disturb the enumeration; with no matches, the handlers are left untouched.
        /// </summary>
        public async Task RemoveHierarchyItemsByRegistrationIdAsync(Guid registrationId)
        {
            var items = Hierarchy.Where(item => item.Value.RegistrationId == registrationId).ToList();
            if (!items.Any()) return;

            // Detached so that the removals below do not run Hierarchy_ItemRemoved. If an awaited
            // removal throws, the method exits before the handlers are reattached.
            RemoveHierarchyEventHandler();
            foreach (var (_, categorization) in items)
            {
                if (categorization is Category category)
                {
                    await Hierarchy.TryRemoveAsync(category.Id);
                    continue;
                }
                if (categorization is CategoryGroup categoryGroup)
                {
                    // A group is removed together with all its nested categories and subgroups,
                    // using their keys in Hierarchy.
                    await RemoveCategoryGroup(categoryGroup);
                }
            }
            AddHierarchyEventHandler();
        }

        /// <summary>
        /// Same snapshot, detach, remove and reattach pattern as for the hierarchy, applied to
        /// subscriptions.
        /// </summary>
        public async Task RemoveCategorySubscriptionsByRegistrationId(Guid registrationId)
        {
            var items = CategorySubscriptions.Where(item => item.Value.RegistrationId == registrationId).ToList();
            if (!items.Any()) return;

            RemoveCategorySubscriptionsEventHandler();
            foreach (var (categorySubscriptionKey, _) in items)
                    await CategorySubscriptions.TryRemoveAsync(categorySubscriptionKey);
            AddCategorySubscriptionsEventHandler();
        }
        #endregion

        /// <summary>
        /// Empties only the hierarchy and subscriptions; Settings is left as is.
        /// </summary>
        public void Clear()
        {
            Hierarchy.Clear();
            CategorySubscriptions.Clear();
        }

        #region Database Functions
        /// <summary>
        /// async void: the dictionary raising the event does not wait for the database writes. For
        /// a group, its own row is saved before its nested items.
        /// </summary>
        private async void Hierarchy_ItemAdded(object sender, Categorization categorization)
        {
            if (categorization is Category category)
            {
                await category.SaveToDatabase(true);
            }
            else if (categorization is CategoryGroup categoryGroup)
            {
                await categoryGroup.SaveToDatabase(true);
                await SaveCategoryGroupSubItems(categoryGroup, true);
            }
        }

        private async void Hierarchy_ItemUpdated(object sender, Categorization categorization)
        {
            if (categorization is Category category)
            {
                await category.SaveToDatabase(false);
            }
            else if (categorization is CategoryGroup categoryGroup)
            {
                await categoryGroup.SaveToDatabase(false);
                await SaveCategoryGroupSubItems(categoryGroup, false);
            }
        }

        private async void Hierarchy_ItemRemoved(object sender, Categorization categorization)
        {
            if (categorization is Category category)
            {
                await category.RemoveFromDatabase();
            }
            else if (categorization is CategoryGroup categoryGroup)
            {
                // The group's nested rows are removed before the group row itself, the reverse of
                // the save order.
                await RemoveCategoryGroupSubItems(categoryGroup);
                await categoryGroup.RemoveFromDatabase();
            }
        }

        private async void CategorySubscriptions_ItemAdded(object sender, CategorySubscription categorySubscription)
        {
            await categorySubscription.SaveToDatabase(true);
        }

        private async void CategorySubscriptions_ItemUpdated(object sender, CategorySubscription categorySubscription)
        {
            await categorySubscription.SaveToDatabase(false);
        }

        private async void CategorySubscriptions_ItemRemoved(object sender, CategorySubscription categorySubscription)
        {
            await categorySubscription.RemoveFromDatabase();
        }

        private async void Settings_ItemAdded(object sender, CategorizationSetting categorizationSetting)
        {
            await categorizationSetting.SaveToDatabase(true);
        }

        private async void Settings_ItemUpdated(object sender, CategorizationSetting categorizationSetting)
        {
            await categorizationSetting.SaveToDatabase(false);
        }

        private async void Settings_ItemRemoved(object sender, CategorizationSetting categorizationSetting)
        {
            await categorizationSetting.RemoveFromDatabase();
        }

        /// <summary>
        /// Saves direct categories first, then each subgroup row followed by its contents,
        /// depth-first, so every group row is written before its children.
        /// </summary>
        private async Task SaveCategoryGroupSubItems(CategoryGroup categoryGroup, bool isNew)
        {
            foreach (var (_, category) in categoryGroup.Categories)
                await category.SaveToDatabase(isNew);
            foreach (var (_, categoryGroupSubGroup) in categoryGroup.SubGroups)
            {
                await categoryGroupSubGroup.SaveToDatabase(isNew);
                await SaveCategoryGroupSubItems(categoryGroupSubGroup, isNew);
            }
        }

        /// <summary>
        /// Post-order: a subgroup's contents are removed before the subgroup row, at every depth.
        /// </summary>
        private async Task RemoveCategoryGroupSubItems(CategoryGroup categoryGroup)
        {
            foreach (var (_, category) in categoryGroup.Categories)
                await category.RemoveFromDatabase();
            foreach (var (_, categoryGroupSubGroup) in categoryGroup.SubGroups)
            {
                await RemoveCategoryGroupSubItems(categoryGroupSubGroup);
                await categoryGroupSubGroup.RemoveFromDatabase();
            }
        }

        /// <summary>
        /// Removes each nested category key and subgroup from Hierarchy before the group's own key,
        /// going by the dictionary keys of Categories rather than by category Id.
        /// </summary>
        private async Task RemoveCategoryGroup(CategoryGroup categoryGroup)
        {
            foreach (var (categoryKey, _) in categoryGroup.Categories)
                await Hierarchy.TryRemoveAsync(categoryKey);
            foreach (var (_, subCategoryGroup) in categoryGroup.SubGroups)
                await RemoveCategoryGroup(subCategoryGroup);
            await Hierarchy.TryRemoveAsync(categoryGroup.Id);
        }
        #endregion
    }
}
