/*
 * Where a category subscription came from: manual, managed configuration or mobile service.
 */
namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.Enums {
	public enum CategorySubscriptionSource {
		Unknown = 0,
		Manual = 1,
		ManagedConfiguration = 2,
		MobileService = 4
	}
}
