/*
 * Forwards every notification operation to whichever INotification implementation Xamarin.Forms
 * DependencyService resolves, so shared code can use one object while the platform does the work.
 * Nothing is cached: each member looks up the implementation again when called. A platform
 * implementation must be registered, because Get returns null otherwise and each call dereferences
 * that result directly.
 */
using PRIRADEX.bellatia.MobileClient.DependencyServices.Interfaces;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Models;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace PRIRADEX.bellatia.MobileClient.DependencyServices
{
    public class Notification : INotification
    {
        /// <summary>
        /// Shared entry point; the class holds no state, so this instance behaves like any other.
        /// </summary>
        public static Notification Instance = new Notification();

        /// <summary>
        /// Awaits the platform task, so exceptions from the platform registration reach the caller.
        /// </summary>
        public async Task RegisterForPush(string[] channels, bool forceRegistration)
        {
            await DependencyService.Get<INotification>().RegisterForPush(channels, forceRegistration);
        }

        public async Task UpdatePushRegistration()
        {
            await DependencyService.Get<INotification>().UpdatePushRegistration();
        }

        public void Clear()
        {
            DependencyService.Get<INotification>().Clear();
        }

        /// <summary>
        /// Looked up again on every read, so the value always comes from the current platform
        /// implementation.
        /// </summary>
        public bool CanEditNotificationSettings => DependencyService.Get<INotification>().CanEditNotificationSettings;

        public void OpenNotificationSystemSettings()
        {
            DependencyService.Get<INotification>().OpenNotificationSystemSettings();
        }

        /// <summary>
        /// Synchronous hand-off; nothing is returned to confirm scheduling.
        /// </summary>
        public void ScheduleNotification(ScheduledNotification scheduledNotification)
        {
            DependencyService.Get<INotification>().ScheduleNotification(scheduledNotification);
        }

        /// <summary>
        /// The id is passed through unchanged; matching it to a scheduled item is up to the
        /// platform.
        /// </summary>
        public void CancelScheduledNotification(int id)
        {
            DependencyService.Get<INotification>().CancelScheduledNotification(id);
        }
    }
}
