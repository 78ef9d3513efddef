/*
 * Keeps the app's stored scheduled reminders and the platform's scheduled local notifications in
 * step, and builds those reminders from remarks. Every add or remove changes the store first and
 * then calls Notification.Instance to schedule or cancel the platform notification with the same
 * integer Id, so the stored Id is the handle used to cancel it. New Ids come from a counter in
 * CurrentNotificationId, which is seeded from the highest stored Id the first time it is needed.
 * ManageScheduledNotifications rebuilds the whole set from a list of remarks, and
 * ManageScheduledNotificationsBundled folds a burst of calls into one delayed run over all stored
 * remarks.
 */
using PRIRADEX.bellatia.MobileClient.DependencyServices;
using PRIRADEX.bellatia.MobileClient.Extensions;
using PRIRADEX.bellatia.MobileClient.PersistentStorage;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PRIRADEX.bellatia.MobileClient.Notifications
{
    public static class LocalNotificationsManager
    {
        /// <summary>
        /// -1 marks the counter as not yet seeded; GenerateNextNotificationId treats any negative
        /// value that way.
        /// </summary>
        public static int NotificationIdDefaultValue { get; } = -1;
        public static int CurrentNotificationId { get; set; } = NotificationIdDefaultValue;

        /// <summary>
        /// Set while a bundled run is waiting or running; calls made in that window are dropped,
        /// since the run reads the remarks only after its delay.
        /// </summary>
        private static bool _isManageScheduledNotificationPending;

        public static int GenerateNextNotificationId()
        {
            // Seeding happens once, or again after CurrentNotificationId is set negative: the
            // counter starts at the highest stored Id, or at -1 when the store is empty, where the
            // -1 placeholder in DefaultIfEmpty keeps Max from throwing.
            if (CurrentNotificationId < 0)
            {
                var topNotificationId = DatabaseFactory.CurrentDatabase().Notifications.ScheduledNotifications.Values.DefaultIfEmpty(new ScheduledNotification(NotificationIdDefaultValue, Guid.Empty, Guid.Empty, null, DateTime.MinValue, string.Empty, string.Empty, NotificationRemarkStatusType.Unknown)).Max(notification => notification.Id);
                CurrentNotificationId = (topNotificationId < 0) ? NotificationIdDefaultValue : topNotificationId;
            }

            // Pre-increments, so with stored Ids 3 and 7 the first call returns 8, and on an empty
            // store it returns 0. At int.MaxValue the counter wraps to 0 instead of overflowing.
            return (CurrentNotificationId < int.MaxValue) ? ++CurrentNotificationId : CurrentNotificationId = 0;
        }

        public static async Task AddOrUpdateScheduledNotification(ScheduledNotification scheduledNotification)
        {
            // If the store already holds an entry equal to the incoming one by
            // ScheduledNotification.Equals, the platform notification is already set, so nothing
            // is stored or rescheduled.
            var existingEntityEqual = DatabaseFactory.CurrentDatabase().Notifications.ScheduledNotifications.Any(notification => notification.Value.Equals(scheduledNotification));

            if (existingEntityEqual)
            {
                return;
            }

            // Any stored entry with the same Id is dropped and its platform notification cancelled
            // before the new one is scheduled, so a changed time or text replaces the old reminder
            // and does not add a second one.
            var existingEntities = DatabaseFactory.CurrentDatabase().Notifications.ScheduledNotifications.Where(notification => notification.Value.Id == scheduledNotification.Id).ToList();

            foreach (var existingEntity in existingEntities)
            {
                await DatabaseFactory.CurrentDatabase().Notifications.ScheduledNotifications.TryRemoveAsync(existingEntity.Key);
                Notification.Instance.CancelScheduledNotification(scheduledNotification.Id);
            }

            // Stored under its own Id as key, the key that RemoveScheduledNotification(int)
            // removes by.
            await DatabaseFactory.CurrentDatabase().Notifications.ScheduledNotifications.AddOrUpdateAsync(scheduledNotification.Id, scheduledNotification);
            Notification.Instance.ScheduleNotification(scheduledNotification);
        }

        public static async Task RemoveScheduledNotification(int scheduledNotificationId)
        {
            var itemRemovedScheduledNotification = await DatabaseFactory.CurrentDatabase().Notifications.ScheduledNotifications.TryRemoveAsync(scheduledNotificationId);

            // Cancelling depends on the removal succeeding, so an Id with no stored entry leaves
            // any platform notification with that Id in place.
            if (!itemRemovedScheduledNotification)
            {
                return;
            }

            Notification.Instance.CancelScheduledNotification(scheduledNotificationId);
        }

        public static async Task RemoveScheduledNotification(Guid remarkId)
        {
            // Matches are copied to a list first so the removals below do not run while the store
            // is being enumerated; each goes through the Id overload so it is also cancelled.
            var scheduledNotificationIdsToRemove = DatabaseFactory.CurrentDatabase().Notifications.ScheduledNotifications.Where(notification => notification.Value.RemarkId == remarkId).ToList();

            foreach (var scheduledNotificationIdToRemove in scheduledNotificationIdsToRemove)
            {
                await RemoveScheduledNotification(scheduledNotificationIdToRemove.Value.Id);
            }
        }

        public static async Task RemoveScheduledNotificationsByRegistrationId(Guid registrationId)
        {
            var scheduledNotificationIdsToRemove = DatabaseFactory.CurrentDatabase().Notifications.ScheduledNotifications.Where(notification => notification.Value.RegistrationId == registrationId).ToList();

            foreach (var scheduledNotificationIdToRemove in scheduledNotificationIdsToRemove)
            {
                await RemoveScheduledNotification(scheduledNotificationIdToRemove.Value.Id);
            }
        }

        public static async Task RemoveAllScheduledNotifications()
        {
            var allScheduledNotifications = DatabaseFactory.CurrentDatabase().Notifications.ScheduledNotifications.ToList();

            foreach (var scheduledNotification in allScheduledNotifications)
            {
                await RemoveScheduledNotification(scheduledNotification.Value.Id);
            }
        }

        public static async Task RemoveAllScheduledNotificationsExcept(List<Guid> remarkGuids)
        {
            // Keeps only entries whose RemarkId is in remarkGuids; an empty list removes every
            // entry.
            var scheduledNotificationIdsToRemove = DatabaseFactory.CurrentDatabase().Notifications.ScheduledNotifications.Where(notification => !remarkGuids.Contains(notification.Value.RemarkId)).ToList();

            foreach (var scheduledNotificationIdToRemove in scheduledNotificationIdsToRemove)
            {
                await RemoveScheduledNotification(scheduledNotificationIdToRemove.Value.Id);
            }
        }

        public static void ManageScheduledNotificationsBundled()
        {
            if (_isManageScheduledNotificationPending)
            {
                return;
            }

            _isManageScheduledNotificationPending = true;

            Task.Run(async () =>
            {
                try
                {
                    // The one-second wait lets further calls arrive and be dropped; the run then
                    // uses whatever remarks are stored at that moment.
                    await Task.Delay(1000);
                    await ManageScheduledNotifications(DatabaseFactory.CurrentDatabase().Remarks.Items.Values.ToList());
                }
                finally
                {
                    // The flag is cleared once the run ends, whether it completed or threw.
                    _isManageScheduledNotificationPending = false;
                }
            });
        }

        public static async Task ManageScheduledNotifications(List<Remark> remarks)
        {
            await Task.Run(async () =>
            {
                // An empty remark list leaves no reminder to keep, so all stored ones are removed.
                if (!remarks.Any())
                {
                    await RemoveAllScheduledNotifications();
                    return;
                }

                var utcNow = DateTime.UtcNow;
                var subscribedCategories = DatabaseFactory.CurrentDatabase().Categorizations.CategorySubscriptions;
                // Collects the remarks that got a start or resolved reminder in this pass; the
                // final cleanup keeps only these.
                var remarksWithNotification = new HashSet<Guid>();

                foreach (var remark in remarks)
                {
                    // remark is not suitable for notification
                    if (remark.CategoryRestrictions.Any() && !remark.CategoryRestrictions.Any(restriction => subscribedCategories.Keys.Contains(restriction.Value.CategoryId)))
                    {
                        // A remark limited to categories, none of them subscribed, loses all its
                        // reminders; a remark with no restrictions passes this check.
                        await RemoveScheduledNotification(remark.RemarkId);
                        continue;
                    }

                    // add notification for remark active
                    if (remark.StartTime.UtcValue > utcNow)
                    {
                        // Only a future start is scheduled. A start already in the past adds
                        // nothing here.
                        await AddScheduledNotification(remark, remark.StartTime.UtcValue, Properties.Resources.NotificationMessage_RemarkActive, NotificationRemarkStatusType.Start);
                        remarksWithNotification.Add(remark.RemarkId);
                    }

                    // add notification for remark resolved
                    if (remark.ResolveMessage != null && remark.EndTime.UtcValue > utcNow)
                    {
                        // The resolved reminder is due at the remark's EndTime and needs a resolve
                        // message.
                        await AddScheduledNotification(remark, remark.EndTime.UtcValue, Properties.Resources.NotificationMessage_RemarkResolved, NotificationRemarkStatusType.ResolveMessageStart);
                        remarksWithNotification.Add(remark.RemarkId);
                    }
                    else
                    {
                        // When no resolved reminder is due, any stored one for this remark would
                        // fire on an outdated end, so only entries of that status type are removed
                        // here.
                        var staleResolvedNotifications = DatabaseFactory.CurrentDatabase().Notifications.ScheduledNotifications.Where(notification => notification.Value.RemarkId == remark.RemarkId && notification.Value.RemarkStatusType == NotificationRemarkStatusType.ResolveMessageStart).ToList();

                        foreach (var staleResolvedNotification in staleResolvedNotifications)
                        {
                            await RemoveScheduledNotification(staleResolvedNotification.Value.Id);
                        }
                    }
                }

                // Reminders for remarks that are no longer present, or that now have no future
                // event, are removed. A remark that got only a resolved reminder in this pass keeps
                // any stored start reminder for it.
                await RemoveAllScheduledNotificationsExcept(remarksWithNotification.ToList());
            });
        }

        private static async Task AddScheduledNotification(Remark remark, DateTime notificationDueTime, string notificationMessage, NotificationRemarkStatusType notificationStatusType)
        {
            // Reusing the Id of the stored entry for this remark and status type makes a repeated
            // pass update that reminder in place; a new Id is drawn only for a first reminder.
            var existingEntry = DatabaseFactory.CurrentDatabase().Notifications.ScheduledNotifications.FirstOrDefault(notification => notification.Value.RemarkId == remark.RemarkId && notification.Value.RemarkStatusType == notificationStatusType);
            var notificationId = existingEntry.Value?.Id ?? GenerateNextNotificationId();
            var remarkLanguage = remark.Localizations.GetRemarkDisplayLanguage();
            // The remark's Reason in the localization chosen by GetRemarkDisplayLanguage is sent
            // along with the fixed resource message.
            var remarkLocalized = remark.Localizations.FirstOrDefault(localization => localization.Value.Culture == remarkLanguage);

            await AddOrUpdateScheduledNotification(new ScheduledNotification(notificationId, remark.RegistrationId, remark.RemarkId, null, notificationDueTime, notificationMessage, remarkLocalized.Value.Reason, notificationStatusType));
        }
    }
}
