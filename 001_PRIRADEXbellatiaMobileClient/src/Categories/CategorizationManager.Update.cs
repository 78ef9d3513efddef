/*
 * Keeps each registration's categories, subscriptions and new/updated/deleted status in step with
 * the mobile service. LoadCategories() starts one load per remark group, all at once. Each load
 * refreshes the local subscriptions from the service, re-sends subscriptions that the managed
 * configuration flagged as changed, and asks the service whether the categorization changed, at
 * most once per 30 seconds per registration. When it changed, or a reload is forced, the hierarchy
 * is fetched. Its timestamps are then compared with the stored status determination timestamp
 * through the GetCategorizationActualization overloads to initialize CategorizationState. The flag
 * set and the in-memory attempt times are static state shared by all these calls.
 */
using PRIRADEX.bellatia.MobileClient.Categories.Models;
using PRIRADEX.bellatia.MobileClient.Models;
using PRIRADEX.bellatia.MobileClient.PersistentStorage;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Enums;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Models;
using PRIRADEX.bellatia.MobileClient.Services;
using Xamarin.Forms;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRIRADEX.bellatia.MobileClient.Notifications;
using PRIRADEX.bellatia.MobileClient.Services.Models;
using Categorization = PRIRADEX.bellatia.MobileClient.PersistentStorage.Models.Categorization;
using Category = PRIRADEX.bellatia.MobileClient.PersistentStorage.Models.Category;
using CategoryGroup = PRIRADEX.bellatia.MobileClient.PersistentStorage.Models.CategoryGroup;

namespace PRIRADEX.bellatia.MobileClient.Categories
{
  /// <summary>
  /// Provides methods for managing categorizations.
  /// </summary>
  public static class CategorizationManager
  {
    #region Fields

    /// <summary>
    /// The registrations whose category subscriptions were changed by the managed configuration.
    /// </summary>
    public static HashSet<Guid> RegistrationsWithChangedCategorySubscriptionsFromManagedConfiguration = new HashSet<Guid>();

    /// <summary>
    /// The last category synchronization attempt per registration.
    /// </summary>
    private static readonly ConcurrentDictionary<Guid, DateTime> LastCategorySynchronizationAttempt = new ConcurrentDictionary<Guid, DateTime>();

    #endregion Fields

    #region Methods

    /// <summary>
    /// Loads all remote categories
    /// </summary>
    /// <returns></returns>
    public static async Task LoadCategories()
    {
      // Each remark group's registration is loaded concurrently. A reload is forced when the
      // registration is in the changed set, or when Guid.Empty is, since Guid.Empty matches every
      // registration here.
      await Task.WhenAll(
        DatabaseFactory.CurrentDatabase().RemarkGroups.Items.Select(remarkGroup => LoadCategories(remarkGroup.Value.RegistrationId, (RegistrationsWithChangedCategorySubscriptionsFromManagedConfiguration.Contains(remarkGroup.Value.RegistrationId) || RegistrationsWithChangedCategorySubscriptionsFromManagedConfiguration.Contains(Guid.Empty)))));
      // Guid.Empty is cleared only after every load has finished, so each registration saw it
      // during this pass. Individual ids are cleared inside each load once
      // RegisterCategorySubscriptions succeeds.
      RegistrationsWithChangedCategorySubscriptionsFromManagedConfiguration.Remove(Guid.Empty);
    }

    /// <summary>
    /// Loads the categories.
    /// </summary>
    /// <returns></returns>
    public static async Task LoadCategories(Guid registrationId, bool forceReload = false)
    {
      // Get remark group of the registration
      if (!DatabaseFactory.CurrentDatabase().RemarkGroups.Items.TryGetValue(registrationId, out RemarkGroup remarkGroup))
        return;
      // IsLoading is set only after the remark group is found, so an unknown registration returns
      // without touching it. It is reset at the early return below or at the end of the method.
      CategorizationState.Instance.IsLoading = true;
      
      // Load subscribed categories
      await LoadSubscribedCategories(remarkGroup.RegistrationId);
      
      // Update category subscriptions of mobile service
      if (RegistrationsWithChangedCategorySubscriptionsFromManagedConfiguration.Contains(registrationId) || RegistrationsWithChangedCategorySubscriptionsFromManagedConfiguration.Contains(Guid.Empty))
        if (await MobileService.RegisterCategorySubscriptions(registrationId)) 
          RegistrationsWithChangedCategorySubscriptionsFromManagedConfiguration.Remove(registrationId);
      
      // Get categorization status determination timestamp
      DatabaseFactory.CurrentDatabase().Categorizations.Settings.TryGetValue(registrationId, out CategorizationSetting categorizationSetting);
      // The first call per registration in this process seeds the attempt time from the persisted
      // LastHierarchySynchronizationTimestamp. When no setting exists it uses DateTime.MinValue,
      // which makes the first check due. Later calls use the in-memory attempt time.
      if (!LastCategorySynchronizationAttempt.ContainsKey(registrationId))
        LastCategorySynchronizationAttempt[registrationId] = categorizationSetting?.LastHierarchySynchronizationTimestamp ?? DateTime.MinValue;
      // Throttle example: a last attempt at 12:00:00 and a call at 12:00:20 give 12:00:30 <
      // 12:00:20, which is false, so no hierarchy check runs; a call at 12:00:31 goes ahead. The
      // attempt time is stored before the service call, so a call that fails still waits out the
      // 30 seconds.
      DateTime statusDeterminationTimestamp = LastCategorySynchronizationAttempt[registrationId];
      
      // Check if it is necessary to update category hierarchy
      bool hierarchyUpdateRequired = statusDeterminationTimestamp.AddSeconds(30) < DateTime.UtcNow;
      // If not update actualization status and return
      // If online but has not the required update interval show also just actualization status
      if (ApplicationState.Instance.IsOffline || !hierarchyUpdateRequired)
      {
        // When the check is skipped, the status determination timestamp is aligned to the last
        // hierarchy sync, and IsLoading is reset directly on the calling thread.
        if (categorizationSetting != null) categorizationSetting.StatusDeterminationTimestamp = categorizationSetting.LastHierarchySynchronizationTimestamp;
        CategorizationState.Instance.IsLoading = false;
        return;
      }
      
      // Save last category synchronization update attempt
      LastCategorySynchronizationAttempt[registrationId] = DateTime.UtcNow;
      // Get actualization status
      Services.Models.CategorizationActualization categorizationActualization = await MobileService.GetCategorizationActualization(registrationId, remarkGroup.Id);
      // Check if new or updated categorization was received and store last checked timestamp
      if (categorizationActualization.HasNewCategorization || categorizationActualization.HasUpdatedCategorization || 
          categorizationActualization.HasDeletedCategorization || forceReload)
      {
        // Load hierarchy to update categorization state for new or updated categories / category groups
        await MobileService.GetCategoryHierarchy(remarkGroup.RegistrationId, remarkGroup.Id);

        // The status timestamp is read back from the database after the hierarchy fetch, not from
        // categorizationSetting captured above, which may have been null when first read.
        statusDeterminationTimestamp = DatabaseFactory.CurrentDatabase().Categorizations.Settings[registrationId].StatusDeterminationTimestamp;
        
        // Update actualization status // e.g. NEW if categorization timestamp is greater than status determination timestamp
        // Do not show as updated if it is already shown as new
        bool checkNew = false, checkUpdated = false, checkDeleted = categorizationActualization.HasDeletedCategorization;
        // Every stored hierarchy entry is checked, with no filter on registrationId. The loop
        // stops once both flags are true, because later entries cannot clear them.
        foreach (KeyValuePair<string, Categorization> keyValuePair in DatabaseFactory.CurrentDatabase().Categorizations.Hierarchy)
        {
          switch (keyValuePair.Value.Type)
          {
            case CategorizationType.CategoryGroup:
              // The unqualified name resolves to the nested private struct, not to the imported
              // Services.Models type, because a nested type takes precedence over types imported
              // by using directives.
              CategorizationActualization categorizationActualizationCategoryGroup =
                GetCategorizationActualization((CategoryGroup)keyValuePair.Value, statusDeterminationTimestamp);
              checkNew = checkNew || categorizationActualizationCategoryGroup.LatestCreateTimestamp > statusDeterminationTimestamp;
              checkUpdated = checkUpdated || categorizationActualizationCategoryGroup.LatestUpdateTimestamp > statusDeterminationTimestamp;
              break;
            // A root category is compared directly, without the hidden-and-unsubscribed skip that
            // applies to categories inside groups.
            case CategorizationType.Category:
              Category category = (Category)keyValuePair.Value;
              checkNew = checkNew || category.CreatedOn > statusDeterminationTimestamp;
              checkUpdated = checkUpdated || category.UpdatedOn > statusDeterminationTimestamp;
              break;
            default:
              // Any other CategorizationType value aborts the whole load with an exception.
              throw new ArgumentOutOfRangeException();
          }
          if (checkNew && checkUpdated) break;
        }
        // The deleted flag comes straight from the service response, while new and updated come
        // from the timestamp comparison above.
        CategorizationState.Initialize(checkNew, checkUpdated , checkDeleted);
      }
      else if (categorizationSetting != null)
        categorizationSetting.StatusDeterminationTimestamp = categorizationSetting.LastHierarchySynchronizationTimestamp;
      // Unlike the early return, this reset is sent to the UI thread, so IsLoading can still read
      // true briefly after the task completes.
      Device.BeginInvokeOnMainThread(() => CategorizationState.Instance.IsLoading = false);
    }

    /// <summary>
    /// Loads the subscribed categories.
    /// </summary>
    /// <returns></returns>
    public static async Task LoadSubscribedCategories(Guid registrationId)
    {
      // Reconciles this registration's local subscriptions with the service list. Example: local
      // {A, B} and service {B, C}, so B is rewritten keeping its stored Source, C is added with
      // source MobileService, and A is removed.
      Dictionary<string, Models.SubscribedCategory> subscribedCategories = await MobileService.GetSubscribedCategories(registrationId);
      // Get currently subscribed categories from local database
      HashSet<string> subscriptionsToRemove = new HashSet<string>(
        DatabaseFactory.CurrentDatabase().Categorizations.CategorySubscriptions.Where(
          subscription => subscription.Value.RegistrationId == registrationId).Select(subscription => subscription.Value.CategoryId));
      foreach (KeyValuePair<string, SubscribedCategory> subscribedCategory in subscribedCategories)
      {
        subscriptionsToRemove.Remove(subscribedCategory.Value.Id);
        DatabaseFactory.CurrentDatabase().Categorizations.CategorySubscriptions.TryGetValue(subscribedCategory.Value.Id, out CategorySubscription categorySubscription);
        // An existing subscription keeps its Source, while IsForced comes from the service for
        // every entry written. A category not yet stored gets MobileService as its source.
        CategorySubscriptionSource source = categorySubscription?.Source ?? CategorySubscriptionSource.MobileService;
        await DatabaseFactory.CurrentDatabase().Categorizations.CategorySubscriptions.AddOrUpdateAsync(subscribedCategory.Value.Id,
          new CategorySubscription(subscribedCategory.Value.Id, registrationId, subscribedCategory.Value.IsForced, source));
      }
      // Removal runs after all adds, and ids listed by the service were taken out of the set, so
      // they are never removed.
      foreach (string subscriptionToRemove in subscriptionsToRemove)
        await DatabaseFactory.CurrentDatabase().Categorizations.CategorySubscriptions.TryRemoveAsync(subscriptionToRemove);
    }

    /// <summary>
    /// Gets the categorization actualization.
    /// </summary>
    /// <param name="categories">The categories.</param>
    /// <param name="statusDeterminationTimestamp">The status determination timestamp.</param>
    /// <returns></returns>
    private static CategorizationActualization GetCategorizationActualization(IEnumerable<Category> categories, DateTime statusDeterminationTimestamp)
    {
      // Both timestamps start at DateTime.MinValue. An empty sequence, or one whose categories are
      // all skipped, therefore returns MinValue, which never exceeds any threshold.
      CategorizationActualization categorizationActualization = new CategorizationActualization
      {
        LatestCreateTimestamp = DateTime.MinValue,
        LatestUpdateTimestamp = DateTime.MinValue
      };
      foreach (Category category in categories)
      {
        // Ignore hidden categories if they are not subscribed
        if (category.IsHidden && !DatabaseFactory.CurrentDatabase().Categorizations.CategorySubscriptions.ContainsKey(category.Id)) continue;
        if (category.CreatedOn > categorizationActualization.LatestCreateTimestamp)
          categorizationActualization.LatestCreateTimestamp = category.CreatedOn;
        if (category.UpdatedOn > categorizationActualization.LatestUpdateTimestamp)
          categorizationActualization.LatestUpdateTimestamp = category.UpdatedOn;
        // Returns early once both maxima pass the threshold, since callers only compare against
        // it. Example: threshold 10:00; a first category created 10:05 and updated 09:00 lets the
        // loop continue; a second one updated 10:10 returns create 10:05 and update 10:10.
        if (categorizationActualization.LatestCreateTimestamp > statusDeterminationTimestamp &&
            categorizationActualization.LatestUpdateTimestamp > statusDeterminationTimestamp)
          return categorizationActualization;
      }
      return categorizationActualization;
    }

    /// <summary>
    /// Gets the categorization actualization.
    /// </summary>
    /// <param name="categoryGroup">The category group.</param>
    /// <param name="statusDeterminationTimestamp">The status determination timestamp.</param>
    /// <returns></returns>
    private static CategorizationActualization GetCategorizationActualization(CategoryGroup categoryGroup, DateTime statusDeterminationTimestamp)
    {
      CategorizationActualization categorizationActualization = new CategorizationActualization
      {
        LatestCreateTimestamp = DateTime.MinValue,
        LatestUpdateTimestamp = DateTime.MinValue
      };
      // The group's own timestamps are the starting maxima; its categories and then its subgroups
      // can only raise them.
      if (categoryGroup.CreatedOn > categorizationActualization.LatestCreateTimestamp)
        categorizationActualization.LatestCreateTimestamp = categoryGroup.CreatedOn;
      if (categoryGroup.UpdatedOn > categorizationActualization.LatestUpdateTimestamp)
        categorizationActualization.LatestUpdateTimestamp = categoryGroup.UpdatedOn;
      // Each of the three stages returns early once both values pass the threshold. A returned
      // pair is an exact maximum only when the whole group was walked; otherwise it only proves
      // the threshold was passed.
      if (categorizationActualization.LatestCreateTimestamp > statusDeterminationTimestamp &&
          categorizationActualization.LatestUpdateTimestamp > statusDeterminationTimestamp)
        return categorizationActualization;
      CategorizationActualization categorizationActualizationCategory =
        GetCategorizationActualization(categoryGroup.Categories.Values.ToList(), statusDeterminationTimestamp);
      if (categorizationActualizationCategory.LatestCreateTimestamp > categorizationActualization.LatestCreateTimestamp)
        categorizationActualization.LatestCreateTimestamp = categorizationActualizationCategory.LatestCreateTimestamp;
      if (categorizationActualizationCategory.LatestUpdateTimestamp > categorizationActualization.LatestUpdateTimestamp)
        categorizationActualization.LatestUpdateTimestamp = categorizationActualizationCategory.LatestUpdateTimestamp;
      if (categorizationActualization.LatestCreateTimestamp > statusDeterminationTimestamp &&
          categorizationActualization.LatestUpdateTimestamp > statusDeterminationTimestamp)
        return categorizationActualization;
      // Subgroups recurse through this same overload, so nesting of any depth is folded into one
      // pair of timestamps.
      foreach (KeyValuePair<string, CategoryGroup> subGroupKeyValuePair in categoryGroup.SubGroups)
      {
        CategorizationActualization categorizationActualizationCategoryGroup =
          GetCategorizationActualization(subGroupKeyValuePair.Value, statusDeterminationTimestamp);
        if (categorizationActualizationCategoryGroup.LatestCreateTimestamp > categorizationActualization.LatestCreateTimestamp)
          categorizationActualization.LatestCreateTimestamp = categorizationActualizationCategoryGroup.LatestCreateTimestamp;
        if (categorizationActualizationCategoryGroup.LatestUpdateTimestamp > categorizationActualization.LatestUpdateTimestamp)
          categorizationActualization.LatestUpdateTimestamp = categorizationActualizationCategoryGroup.LatestUpdateTimestamp;
        if (categorizationActualization.LatestCreateTimestamp > statusDeterminationTimestamp &&
            categorizationActualization.LatestUpdateTimestamp > statusDeterminationTimestamp)
          return categorizationActualization;
      }
      return categorizationActualization;
    }
    #endregion Methods

    #region Nested Types

    /// <summary>
    /// Latest create and update timestamps of a categorization.
    /// </summary>
    private struct CategorizationActualization
    {
      /// <summary>
      /// Gets or sets the latest create timestamp.
      /// </summary>
      /// <value>The latest create timestamp.</value>
      public DateTime LatestCreateTimestamp { get; set; }

      /// <summary>
      /// Gets or sets the latest update timestamp.
      /// </summary>
      /// <value>The latest update timestamp.</value>
      public DateTime LatestUpdateTimestamp { get; set; }
    }
    #endregion Nested Types
  }
}
