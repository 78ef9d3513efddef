/*
 * Turns a JSON categorization hierarchy into Categorization models for one registration, and
 * rebuilds that registration's category subscriptions from the new data. Parse snapshots every
 * stored subscription, deletes the ones for this registration, and then walks the root
 * CategoryGroups and Categories arrays. ParseCategoryGroups recurses through nested groups and
 * calls ParseCategories for each group's categories. ParseCategories writes a subscription back
 * only when its category id appears in the parsed data, so subscriptions to categories missing
 * from the JSON stay deleted. The snapshot dictionary is passed down through every recursive call
 * and is only read there.
 */
using PRIRADEX.bellatia.MobileClient.Extensions;
using PRIRADEX.bellatia.MobileClient.PersistentStorage;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Models;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PRIRADEX.bellatia.MobileClient.Categories
{
  /// <summary>
  /// Provides methods for parsing categorization hierarchies.
  /// </summary>
  public class CategorizationHierarchyManager
  {
    #region Methods

    /// <summary>
    /// Parses the categorization hierarchy JSON.
    /// </summary>
    /// <param name="registrationId">The registration identifier.</param>
    /// <param name="categorizationHierarchyJsonString">The categorization hierarchy as JSON as string.</param>
    /// <returns></returns>
    public static async Task<IEnumerable<Categorization>> Parse(Guid registrationId, string categorizationHierarchyJsonString)
    {
      List<Categorization> categorizations = new List<Categorization>();
      // A null, empty or whitespace-only string returns an empty list at once, before any
      // subscription is touched, so the stored subscriptions stay as they are.
      if (string.IsNullOrWhiteSpace(categorizationHierarchyJsonString)) return categorizations;
      // The snapshot holds the stored subscriptions of all registrations, keyed as in the store.
      // It is taken before the removal so that ParseCategories and the catch block can still read
      // them.
      Dictionary<string, CategorySubscription> subscribedCategories =
        DatabaseFactory.CurrentDatabase().Categorizations.CategorySubscriptions.ToDictionary(item => item.Key, item => item.Value);
      // From here on, a subscription for a category missing from the new data is dropped; if
      // parsing throws after this line, the snapshot is written back before rethrowing.
      await DatabaseFactory.CurrentDatabase().Categorizations.RemoveCategorySubscriptionsByRegistrationId(registrationId);
      try
      {
        JObject categorizationHierarchyJson = JObject.Parse(categorizationHierarchyJsonString);
        JArray rootCategoriesJson = categorizationHierarchyJson.GetValue<JArray>("Categories");
        JArray rootCategoryGroupsJson = categorizationHierarchyJson.GetValue<JArray>("CategoryGroups");
        // Only root-level groups and categories go into the returned list, groups first, each with
        // an empty string as parent id. Nested categories and subgroups can be reached only
        // through each group's Categories and SubGroups collections.
        categorizations.AddRange(await ParseCategoryGroups(registrationId, string.Empty, rootCategoryGroupsJson, subscribedCategories));
        categorizations.AddRange(await ParseCategories(registrationId, string.Empty, rootCategoriesJson, subscribedCategories));
      }
      catch
      {
        // Every snapshot entry is written back. This includes entries of other registrations that
        // were never removed and entries that ParseCategories had already put back.
        foreach (KeyValuePair<string, CategorySubscription> item in subscribedCategories)
          await DatabaseFactory.CurrentDatabase().Categorizations.CategorySubscriptions.AddOrUpdateAsync(item.Key, item.Value);
        // A bare throw keeps the original stack trace of the parse failure for the caller.
        throw;
      }
      return categorizations;
    }

    /// <summary>
    /// Parses the category groups.
    /// </summary>
    /// <param name="registrationId">The registration identifier.</param>
    /// <param name="parentId">The parent identifier.</param>
    /// <param name="categoryGroups">The category groups.</param>
    /// <param name="subscribedCategories">The subscribed categories.</param>
    /// <returns></returns>
    private static async Task<IEnumerable<CategoryGroup>> ParseCategoryGroups(Guid registrationId, string parentId, JArray categoryGroups,
                                                                              Dictionary<string, CategorySubscription> subscribedCategories)
    {
      List<CategoryGroup> parsedCategoryGroups = new List<CategoryGroup>();
      // Null or empty arrays give an empty list, which also ends the recursion at the leaves of
      // the tree.
      if (categoryGroups == null || categoryGroups.Count == 0) return parsedCategoryGroups;
      // Cast<JObject> throws InvalidCastException during enumeration if an element is not a JSON
      // object; Parse then restores the subscriptions and rethrows.
      foreach (JObject categoryGroup in categoryGroups.Cast<JObject>())
      {
        // An empty object such as {} has no values and is skipped without producing a group.
        if (!categoryGroup.HasValues) continue;
        DateTime createdOn = categoryGroup.GetValue<DateTime>("CreatedOn");
        DateTime updatedOn = categoryGroup.GetValue<DateTime>("UpdatedOn");
        CategoryGroup categoryGroupModel = new CategoryGroup(categoryGroup.GetValue<string>("Id"), registrationId, parentId, createdOn, updatedOn);
        foreach (JObject localization in categoryGroup.GetValue<JArray>("Localizations"))
        {
          string culture = localization.GetValue<string>("Culture");
          string caption = localization.GetValue<string>("Caption");
          string description = localization.GetValue<string>("Description") ?? string.Empty;
          // Each localization gets a fresh Guid, so AddOrUpdate always adds. Two entries for the
          // same culture are both kept.
          CategoryGroupLocalization categoryGroupLocalizationModel = new CategoryGroupLocalization(Guid.NewGuid(), categoryGroupModel.Id, culture,
                                                                                                   caption, description);
          categoryGroupModel.Localizations.AddOrUpdate(categoryGroupLocalizationModel.Id, categoryGroupLocalizationModel);
        }
        // Categories are parsed before subgroups, with this group's id as their parent id. Each
        // subscription is therefore written back as soon as its category is found anywhere in the
        // tree.
        foreach (Category category in await ParseCategories(registrationId, categoryGroupModel.Id,
                                                             categoryGroup.GetValue<JArray>("Categories"), subscribedCategories))
        {
          categoryGroupModel.Categories.AddOrUpdate(category.Id, category);
        }
        foreach (CategoryGroup subGroup in await ParseCategoryGroups(registrationId, categoryGroupModel.Id,
                                                                     categoryGroup.GetValue<JArray>("CategoryGroups"), subscribedCategories))
        {
          categoryGroupModel.SubGroups.AddOrUpdate(subGroup.Id, subGroup);
        }
        parsedCategoryGroups.Add(categoryGroupModel);
      }
      return parsedCategoryGroups;
    }

    /// <summary>
    /// Parses the categories.
    /// </summary>
    /// <param name="registrationId">The registration identifier.</param>
    /// <param name="parentId">The parent identifier.</param>
    /// <param name="categories">The categories.</param>
    /// <param name="subscribedCategories">The subscribed categories.</param>
    /// <returns></returns>
    private static async Task<IEnumerable<Category>> ParseCategories(Guid registrationId, string parentId, JArray categories,
                                                                     Dictionary<string, CategorySubscription> subscribedCategories)
    {
      List<Category> parsedCategories = new List<Category>();
      if (categories == null || categories.Count == 0) return parsedCategories;
      foreach (JObject category in categories.Cast<JObject>())
      {
        if (!category.HasValues) continue;
        string categoryId = category.GetValue<string>("Id");
        // This is where a subscription is put back: only a category present in the new hierarchy
        // gets its snapshot subscription written again, keyed by the subscription's CategoryId.
        // Example: snapshot {A, B} and JSON containing only A, so A is written back and B stays
        // deleted.
        if (subscribedCategories.TryGetValue(categoryId, out CategorySubscription categorySubscription))
          await DatabaseFactory.CurrentDatabase().Categorizations.CategorySubscriptions.AddOrUpdateAsync(
            categorySubscription.CategoryId, categorySubscription);
        DateTime createdOn = category.GetValue<DateTime>("CreatedOn");
        DateTime updatedOn = category.GetValue<DateTime>("UpdatedOn");
        // Hidden is read from the JSON and stored on the model; it has no effect on whether the
        // subscription was put back above.
        bool hidden = category.GetValue<bool>("Hidden");
        Category categoryModel = new Category(categoryId, registrationId, parentId, createdOn, updatedOn, hidden);
        foreach (JObject localization in category.GetValue<JArray>("Localizations"))
        {
          string culture = localization.GetValue<string>("Culture");
          string caption = localization.GetValue<string>("Caption");
          // A missing Description becomes an empty string, while Culture and Caption are taken as
          // given.
          string description = localization.GetValue<string>("Description") ?? string.Empty;
          CategoryLocalization categoryLocalizationModel = new CategoryLocalization(Guid.NewGuid(), categoryModel.Id, culture, caption, description);
          categoryModel.Localizations.AddOrUpdate(categoryLocalizationModel.Id, categoryLocalizationModel);
        }
        parsedCategories.Add(categoryModel);
      }
      return parsedCategories;
    }
    #endregion Methods
  }
}
