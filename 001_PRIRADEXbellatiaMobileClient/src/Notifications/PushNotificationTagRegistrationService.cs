/*
 * Service that registers push notification tags, or None (0).
 */
namespace PRIRADEX.bellatia.MobileClient.Notifications {
	public enum PushNotificationTagRegistrationService {
		None = 0,
		AzureNotificationHub = 1,
		PriradexBellatiaMobileService = 2
	}
}
