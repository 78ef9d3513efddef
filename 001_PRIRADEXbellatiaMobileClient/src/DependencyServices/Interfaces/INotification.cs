/*
 * Contract for push registration by channel names, with an optional forced registration, and for
 * updating that registration. It also covers a Clear call, a flag that says whether notification
 * settings can be edited, opening the system settings, and scheduling or cancelling notifications
 * by integer id.
 */
using System.Threading.Tasks;

namespace PRIRADEX.bellatia.MobileClient.DependencyServices.Interfaces {
	public interface INotification {
		Task RegisterForPush(string[] channels, bool forceRegistration);

		Task UpdatePushRegistration();

		void Clear();

		bool CanEditNotificationSettings { get; }

		void OpenNotificationSystemSettings();

		void ScheduleNotification(PersistentStorage.Models.ScheduledNotification scheduledNotification);

		void CancelScheduledNotification(int id);
	}
}
