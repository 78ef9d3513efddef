/*
 * Groups the scheduled notifications and the notification settings, and ties the dictionary's
 * events to database persistence. After AddScheduledNotificationsEventHandler runs, an added item
 * is saved as new, an updated item is saved as existing, and a removed item is deleted from the
 * database. Handlers are subscribed with +=, so calling the add method twice makes each event save
 * twice, and ScheduledNotifications has to be assigned before either method is called.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using PRIRADEX.bellatia.MobileClient.Models;
using PRIRADEX.bellatia.MobileClient.Notifications;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.Models
{
    public class Notifications
    {
        public DatabaseObjectConcurrentObservableDictionary<int, ScheduledNotification> ScheduledNotifications { get; set; }
        public NotificationSettings Settings { get; set; }

        public void AddScheduledNotificationsEventHandler()
        {
            ScheduledNotifications.ItemAdded += ScheduledNotifications_ItemAdded;
            ScheduledNotifications.ItemUpdated += ScheduledNotifications_ItemUpdated;
            ScheduledNotifications.ItemRemoved += ScheduledNotifications_ItemRemoved;
        }

        public void RemoveScheduledNotificationsEventHandler()
        {
            ScheduledNotifications.ItemAdded -= ScheduledNotifications_ItemAdded;
            ScheduledNotifications.ItemUpdated -= ScheduledNotifications_ItemUpdated;
            ScheduledNotifications.ItemRemoved -= ScheduledNotifications_ItemRemoved;
        }

        public async Task RemoveScheduledNotificationsByRegistrationId(Guid registrationId)
        {
            // ToList takes a snapshot of the matching pairs, so the removals below do not change
            // the collection being enumerated.
            var itemsToRemove = ScheduledNotifications.Where(item => item.Value.RegistrationId == registrationId).ToList();

            // With no matches, the method returns before touching the subscriptions.
            if (!itemsToRemove.Any())
                return;

            // Handlers are detached while removing, so any ItemRemoved raised by TryRemoveAsync
            // does not call RemoveFromDatabase through this class; they are reattached after the
            // loop.
            RemoveScheduledNotificationsEventHandler();

            foreach (var item in itemsToRemove)
            {
                await ScheduledNotifications.TryRemoveAsync(item.Key, false);
            }

            AddScheduledNotificationsEventHandler();
        }

        /// <summary>
        /// async void because it is an event handler; whatever raises ItemAdded does not wait for
        /// the save to finish.
        /// </summary>
        private async void ScheduledNotifications_ItemAdded(object sender, ScheduledNotification notification)
        {
            await notification.SaveToDatabase(true);
        }

        private async void ScheduledNotifications_ItemUpdated(object sender, ScheduledNotification notification)
        {
            await notification.SaveToDatabase(false);
        }

        private async void ScheduledNotifications_ItemRemoved(object sender, ScheduledNotification notification)
        {
            await notification.RemoveFromDatabase();
        }
    }
}
