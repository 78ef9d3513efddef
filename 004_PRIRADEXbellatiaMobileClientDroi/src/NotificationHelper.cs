/*
 * Shows local notifications and schedules or cancels exact alarms that later fire a broadcast
 * receiver. CreateNotification registers the channel first, then builds a notification that opens
 * a given activity when tapped. On API 26 and later, sound, vibration and light come from the
 * channel; older versions apply those flags per notification. Scheduling and cancelling both build
 * their PendingIntent the same way from the receiver type and the notification id. That shared
 * construction lets a cancel call match an alarm set earlier.
 */
using Android.App;
using Android.Content;
using Android.OS;
using PRIRADEX.bellatia.MobileClient.Droid.Service.Interfaces;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Models;
using Java.Lang;
using Java.Util;
using System;
using Xamarin.Forms;

namespace PRIRADEX.bellatia.MobileClient.Droid.Service
{
    public static class NotificationHelper
    {
        /// <summary>
        /// Creates a visual notification (notification drawer). If vibration, sound and/or a lighting color is turned on, they are activated as well.
        /// Source: http://stackoverflow.com/a/29968401
        /// </summary>
        /// <param name="context">The application context.</param>
        /// <param name="title">Title of the notification.</param>
        /// <param name="desc">Description of the notification.</param>
        /// <param name="vibrate">Vibration on/off.</param>
        /// <param name="sound">Sound on/off.</param>
        /// <param name="useLight">Light on/off.</param>
        /// <param name="lightValueString">Hex-based string of a color.</param>
        public static void CreateNotification(Context context, Type activity, string title, string desc, bool vibrate, bool sound, bool useLight, string lightValueString)
        {
            // The channel must exist before a notification that uses its id can be posted on API
            // 26 and later.
            NotificationChannelHelper.CreateChannel(context);

            NotificationManager notificationService = context.GetSystemService("notification") as NotificationManager;
            Intent intent = new Intent(context, activity);
            // Request code 0 and no flags, so every notification reuses the same activity
            // PendingIntent.
            PendingIntent resultPendingIntent = PendingIntent.GetActivity(context, 0, intent, 0);
            int accentColor = int.Parse("2E5D7E", System.Globalization.NumberStyles.HexNumber);

            Notification.Builder builder = new Notification.Builder(context).SetSmallIcon(Resource.Drawable.icon_bw).SetContentTitle(title).SetContentText(desc).SetContentIntent(resultPendingIntent).SetAutoCancel(true);
            // On API 26 and later, the vibrate, sound, useLight and lightValueString arguments are
            // ignored.
            if (Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.O)
            {
                builder.SetChannelId(Constants.AndroidNotificationChannelId);
                // The notification id is always 1, so each new notification replaces the one
                // currently shown.
                notificationService.Notify(1, builder.Build());
            }
            else
            {
                if (useLight)
                {
                    int lightValue = 0;
                    if (!string.IsNullOrWhiteSpace(lightValueString))
                    {
                        // For example, "#FF0000" loses its '#' and becomes "FF0000", which parses
                        // to 16711680 (0xFF0000). An empty or blank string leaves the value at 0.
                        lightValue = int.Parse(lightValueString.Replace("#", ""), System.Globalization.NumberStyles.HexNumber);
                    }

                    // Blinks the light on for 500 ms and off for 2000 ms.
                    builder.SetLights(lightValue, 500, 2000);
                }

                NotificationDefaults defaults = 0;

                if (vibrate)
                {
                    defaults |= NotificationDefaults.Vibrate;
                }

                if (sound)
                {
                    defaults |= NotificationDefaults.Sound;
                }

                // When neither vibration nor sound is requested, an explicit single-zero vibration
                // pattern is set instead of defaults.
                if (defaults != 0)
                {
                    builder.SetDefaults(defaults);
                }
                else
                {
                    builder.SetVibrate(new long[] { 0 });
                }

                // SetPriority is called only from API 16 and SetColor only from API 21, based on
                // the numeric SDK level.
                if ((int)Build.VERSION.SdkInt >= 16)
                {
                    builder = builder.SetPriority((int)NotificationPriority.High);
                }

                if ((int)Build.VERSION.SdkInt >= 21)
                {
                    builder = builder.SetColor(accentColor);
                }

                notificationService.Notify(1, builder.Build());
            }
        }

        /// <summary>
        /// Schedule a new notifications
        /// </summary>        
        public static void ScheduleNotification(ScheduledNotification scheduledNotification)
        {
            // Gets the receiver type from the IAndroidHelper registered with DependencyService, so
            // it matches the type CancelScheduledNotification uses.
            ScheduleNotification(scheduledNotification, Xamarin.Forms.DependencyService.Get<IAndroidHelper>().GetAlarmReceiverType());
        }

        /// <summary>
        /// Schedule a new notifications
        /// </summary>        
        public static void ScheduleNotification(ScheduledNotification scheduledNotification, Type alarmReceiverType)
        {
            Calendar calendar = Calendar.Instance;
            Intent intent = GetAlarmReciverIntent(alarmReceiverType, scheduledNotification.Id);
            PendingIntent pendingIntent = GetPendingIntent(scheduledNotification.Id, intent);

            // The calendar starts at the current time, so its milliseconds field keeps the current
            // value, because Set below does not touch it.
            calendar.TimeInMillis = JavaSystem.CurrentTimeMillis();

            // For example, a local due time of 14:30:45 on 3 May schedules the calendar for
            // 14:30:00. The month becomes 4 because Java Calendar months start at 0, and seconds
            // are forced to 0.
            var localDate = scheduledNotification.DueDate.ToLocalTime();
            calendar.Set(localDate.Year,
                localDate.Month - 1,
                localDate.Day,
                localDate.Hour,
                localDate.Minute,
                0);

            // RtcWakeup with SetExact fires at that wall-clock time and wakes the device if it is
            // asleep.
            AlarmManager.SetExact(AlarmType.RtcWakeup, calendar.TimeInMillis, pendingIntent);
        }

        /// <summary>
        /// Cancel a scheduled notification.
        /// </summary>
        public static void CancelScheduledNotification(int id)
        {
            CancelScheduledNotification(id, Xamarin.Forms.DependencyService.Get<IAndroidHelper>().GetAlarmReceiverType());
        }

        /// <summary>
        /// Cancel a scheduled notification.
        /// </summary>
        public static void CancelScheduledNotification(int id, Type alarmReceiverType)
        {
            // The same receiver type, action and request code rebuild a PendingIntent that matches
            // the one set in ScheduleNotification.
            Intent intent = GetAlarmReciverIntent(alarmReceiverType, id);
            PendingIntent pendingIntent = GetPendingIntent(id, intent);

            if (pendingIntent != null)
            {
                // Cancels the PendingIntent itself and also removes any alarm registered with it.
                pendingIntent.Cancel();

                AlarmManager.Cancel(pendingIntent);
            }
        }

        private static AlarmManager AlarmManager
        {
            get
            {
                // Gets the alarm service from the application context on every access.
                return Android.App.Application.Context.GetSystemService(Context.AlarmService) as AlarmManager;
            }
        }

        private static Intent GetAlarmReciverIntent(Type alarmReceiverType, int id)
        {
            Intent intent = new Intent(Android.App.Application.Context, alarmReceiverType);
            intent.PutExtra("alarmId", id);
            // Every alarm shares this package-prefixed action. The alarm id travels as the
            // "alarmId" extra.
            intent.SetAction(Android.App.Application.Context.PackageName + ".REMARK_STATUS_CHANGED");

            return intent;
        }

        private static PendingIntent GetPendingIntent(int id, Intent intent)
        {
            // The id is the request code, which keeps different alarms apart. UpdateCurrent
            // replaces the extras of an existing matching PendingIntent instead of creating a
            // second one.
            return PendingIntent.GetBroadcast(Android.App.Application.Context, id, intent, PendingIntentFlags.UpdateCurrent);
        }
    }
}
