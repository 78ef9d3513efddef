/*
 * Contract for persistent storage: nine model-typed properties expose the stored data, and
 * asynchronous loaders each take an optional forceReload flag that defaults to false. There are
 * fifteen Load…Async methods plus InitializeCache, more than there are properties. Some data sets,
 * such as remark history, confirmations and scheduled notifications, therefore have a loader but
 * no property of their own. Writes go through the generic SaveAsync and RemoveAsync, and
 * CloseAsync ends use of the store.
 */
using System.Threading.Tasks;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.Interfaces {
	public interface IDatabase {
		Models.ApplicationSettings ApplicationSettings { get; }

		Models.RemarkGroupRegistrations RemarkGroupRegistrations { get; }

		Models.RemarkGroups RemarkGroups { get; }

		Models.WebServiceSettings WebServiceSettings { get; }

		Models.RemarksFiles RemarksFiles { get; }

		Models.Remarks Remarks { get; }

		Models.Categorizations Categorizations { get; }

		Models.ErrorLog ErrorLog { get; }

		Models.Notifications Notifications { get; }

		Task CloseAsync();

		Task InitializeCache(bool forceReload = false);

		Task LoadApplicationSettingsAsync(bool forceReload = false);

		Task LoadRemarkGroupRegistrationsAsync(bool forceReload = false);

		Task LoadWebServiceSettingsAsync(bool forceReload = false);

		Task LoadRemarkGroupsAsync(bool forceReload = false);

		Task LoadRemarksFilesAsync(bool forceReload = false);

		Task LoadRemarksAsync(bool forceReload = false);

		Task LoadRemarkHistoryAsync(bool forceReload = false);

		Task LoadRemarksSettingsAsync(bool forceReload = false);

		Task LoadRemarkConfirmationsAsync(bool forceReload = false);

		Task LoadCategorizationHierarchyAsync(bool forceReload = false);

		Task LoadCategorySubscriptionsAsync(bool forceReload = false);

		Task LoadCategorizationSettingsAsync(bool forceReload = false);

		Task LoadErrorLogAsync(bool forceReload = false);

		Task LoadScheduledNotificationsAsync(bool forceReload = false);

		Task LoadNotificationSettingsAsync(bool forceReload = false);

		/// <summary>
		/// T has no constraint, so any type compiles here, and checks on value can only happen at
		/// run time in the implementation.
		/// </summary>
		Task SaveAsync<T>(T value, bool isNew);

		Task RemoveAsync<T>(T value);
	}
}
