/*
 * Registers the device with an Azure Notification Hub for push messages, and wraps Android
 * notification features for shared code. Registration reads the native push service id from the
 * database, asking IAndroidHelper for one when none is stored. It then removes earlier hub
 * registrations, registers the main template, and records the id as registered. Some failures
 * start a shared 30-second timer that reruns the update; after a success the timer is disposed.
 * Clearing, channel settings and scheduled notifications are handed to Android's notification
 * manager and helper classes.
 */
using System.Threading.Tasks;
using PRIRADEX.bellatia.MobileClient.DependencyServices.Interfaces;
using PRIRADEX.bellatia.MobileClient.ErrorLogging;
using PRIRADEX.bellatia.MobileClient.Notifications;
using PRIRADEX.bellatia.MobileClient.PersistentStorage;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Models;
using Timer = System.Timers.Timer;
using PRIRADEX.bellatia.MobileClient.Droid.Service.Interfaces;
using System.Timers;
using Android.OS;
using Android.App;
using WindowsAzure.Messaging;
using Android.Content;

[assembly: Xamarin.Forms.Dependency(typeof(PRIRADEX.bellatia.MobileClient.Droid.Service.DependencyService.Notification))]
namespace PRIRADEX.bellatia.MobileClient.Droid.Service.DependencyService
{
    public class Notification : INotification
    {
        /// <summary>
        /// Static, so one retry timer is shared by all instances. Null means no retry is pending,
        /// or the timer was torn down after a success.
        /// </summary>
        private static Timer _retryPushNotificationRegistrationTimer;

        public async Task RegisterForPush(string[] channels, bool forceRegistration)
        {
            await Task.Run(async () =>
            {
                var pnsId = DatabaseFactory.CurrentDatabase.Invoke().Notifications.Settings.NativePushNotificationServiceRegistrationId;
                // Work is skipped only when a stored id exists, equals the id already registered,
                // and registration is not forced.
                if (!string.IsNullOrWhiteSpace(pnsId) && pnsId == DatabaseFactory.CurrentDatabase.Invoke().Notifications.Settings.RegisteredNativePushNotificationServiceRegistrationId && !forceRegistration)
                {
                    return;
                }

                await UpdatePushRegistration();
            });
        }

        public async Task UpdatePushRegistration()
        {
            await UpdatePushRegistration(true);
        }

        public async Task UpdatePushRegistration(bool logExceptionsOnline)
        {
            await Task.Run(async () =>
            {
                // Passing true lets the check fetch a fresh id once when none is stored.
                var storedPnsRegistrationId = await CheckStoredPnsRegistrationId(true);
                if (!storedPnsRegistrationId)
                {
                    // With no id to register, a retry is scheduled only if nothing was ever
                    // registered. An earlier registration is left as it is.
                    if (string.IsNullOrWhiteSpace(DatabaseFactory.CurrentDatabase.Invoke().Notifications.Settings.RegisteredNativePushNotificationServiceRegistrationId))
                    {
                        StartRetryPushNotificationRegistrationTimer();
                    }

                    return;
                }

                var pnsId = DatabaseFactory.CurrentDatabase.Invoke().Notifications.Settings.NativePushNotificationServiceRegistrationId;
                var hub = new NotificationHub(Constants.NotificationHubName, Constants.ListenConnectionString, Application.Context);

                var oldPnsId = DatabaseFactory.CurrentDatabase.Invoke().Notifications.Settings.RegisteredNativePushNotificationServiceRegistrationId;
                // Earlier registrations are removed under the last registered id, or under the
                // current id when none was recorded. A failure here is only logged, so
                // registration still proceeds.
                var toUnregister = string.IsNullOrWhiteSpace(oldPnsId) ? pnsId : oldPnsId;

                try
                {
                    hub.UnregisterAll(toUnregister);
                }
                catch (System.Exception ex)
                {
                    if (logExceptionsOnline)
                    {
                        CloudLogger.LogException(ex, "21FE");
                    }
                    else
                    {
                        LocalLogger.LogError(ex, "07C0");
                    }
                }

                try
                {
                    hub.RegisterTemplate(pnsId, "MainTemplate", PushNotificationsManager.GetAndroidTemplate(), PushNotificationsManager.GetChannels());
                    // The id is saved as registered only after the hub accepts the template, which
                    // is what lets later RegisterForPush calls skip.
                    DatabaseFactory.CurrentDatabase.Invoke().Notifications.Settings.RegisteredNativePushNotificationServiceRegistrationId = pnsId;
                }
                catch (System.Exception ex)
                {
                    if (logExceptionsOnline)
                    {
                        CloudLogger.LogException(ex, "D689");
                        // Only the online-logging path schedules a retry. The timer calls that
                        // same path, so a failing retry schedules the next one until a call
                        // succeeds.
                        StartRetryPushNotificationRegistrationTimer();
                    }
                    else
                    {
                        LocalLogger.LogError(ex, "1B66");
                    }

                    return;
                }

                // Reached only on success, this stops and drops any pending retry.
                EndRetryPushNotificationRegistrationTimer();
            });
        }

        public void Clear()
        {
            var notificationManager = NotificationManager.FromContext(Application.Context);
            notificationManager?.CancelAll();
        }

        /// <summary>
        /// True below API 26. From API 26 on, notification settings belong to system channels.
        /// </summary>
        public bool CanEditNotificationSettings => (int)Build.VERSION.SdkInt < 26;

        public void OpenNotificationSystemSettings()
        {
            // The channel is created first, so the settings page opened for its id has a channel
            // to show.
            NotificationChannelHelper.CreateChannel(Application.Context);

            var intent = new Intent("android.settings.CHANNEL_NOTIFICATION_SETTINGS");
            intent.PutExtra("android.provider.extra.CHANNEL_ID", Constants.AndroidNotificationChannelId);
            intent.PutExtra("android.provider.extra.APP_PACKAGE", Application.Context.PackageName);
            intent.AddFlags(ActivityFlags.NewTask);

            Application.Context.StartActivity(intent);
        }

        public void ScheduleNotification(ScheduledNotification scheduledNotification)
        {
            NotificationHelper.ScheduleNotification(scheduledNotification);
        }

        public void CancelScheduledNotification(int id)
        {
            NotificationHelper.CancelScheduledNotification(id);
        }

        private async Task<bool> CheckStoredPnsRegistrationId(bool refreshPnsId)
        {
            if (!string.IsNullOrWhiteSpace(DatabaseFactory.CurrentDatabase.Invoke().Notifications.Settings.NativePushNotificationServiceRegistrationId))
            {
                return true;
            }

            if (!refreshPnsId)
            {
                return false;
            }

            var pnsRegistrationId = await Xamarin.Forms.DependencyService.Get<IAndroidHelper>().GetPnsId();
            if (!string.IsNullOrWhiteSpace(pnsRegistrationId))
            {
                DatabaseFactory.CurrentDatabase.Invoke().Notifications.Settings.NativePushNotificationServiceRegistrationId = pnsRegistrationId;
            }

            // The recursive call passes false, so at most one fetch is made; the result only says
            // whether an id is now stored.
            return await CheckStoredPnsRegistrationId(false);
        }

        private void StartRetryPushNotificationRegistrationTimer()
        {
            if (_retryPushNotificationRegistrationTimer == null)
            {
                _retryPushNotificationRegistrationTimer = new Timer
                {
                    Interval = 30000
                };

                // The handler disables the timer before retrying, so only one tick runs at a time.
                // A failing retry re-enables it through
                // StartRetryPushNotificationRegistrationTimer.
                _retryPushNotificationRegistrationTimer.Elapsed += async (sender, args) =>
                {
                    _retryPushNotificationRegistrationTimer.Enabled = false;
                    await UpdatePushRegistration();
                };
            }

            // An enabled timer means a retry is already pending, so its interval is not restarted.
            if (_retryPushNotificationRegistrationTimer.Enabled)
            {
                return;
            }

            _retryPushNotificationRegistrationTimer.Enabled = true;
        }

        private void EndRetryPushNotificationRegistrationTimer()
        {
            if (_retryPushNotificationRegistrationTimer == null)
            {
                return;
            }

            // Stopping, closing and nulling the timer lets a later failure build a fresh one.
            _retryPushNotificationRegistrationTimer.Stop();
            _retryPushNotificationRegistrationTimer.Close();
            _retryPushNotificationRegistrationTimer = null;
        }
    }
}
