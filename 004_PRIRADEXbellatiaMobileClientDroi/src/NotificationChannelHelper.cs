/*
 * Registers the app's high-importance notification channel, using the channel id and name from
 * Constants, on Android 8.0 (API 26, O) and later, and does nothing on older versions.
 */
using Android.Content;
using Android.OS;
using Android.App;

namespace PRIRADEX.bellatia.MobileClient.Droid.Service
{
    public static class NotificationChannelHelper
    {
        public static void CreateChannel(Context context)
        {
            // Notification channels exist only from API 26, so older devices return early.
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
            {
                return;
            }

            NotificationManager notificationService =
               context.GetSystemService(Context.NotificationService) as NotificationManager;

            NotificationChannel androidNotificationChannel = new NotificationChannel(
               Constants.AndroidNotificationChannelId,
               Constants.AndroidNotificationChannelName,
               NotificationImportance.High);

            // Creating a channel again with the same id does not duplicate it, so calling this
            // before every notification is harmless.
            notificationService?.CreateNotificationChannel(androidNotificationChannel);
        }
    }
}
