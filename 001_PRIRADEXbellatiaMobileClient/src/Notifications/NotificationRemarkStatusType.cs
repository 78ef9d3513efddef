/*
 * Remark notification status kinds with power-of-two values; Unknown is 0.
 */
namespace PRIRADEX.bellatia.MobileClient.Notifications {
	public enum NotificationRemarkStatusType {
		Unknown = 0,
		Start = 1,
		End = 2,
		Statusupdate = 4,
		ResolveMessageStart = 8
	}
}
