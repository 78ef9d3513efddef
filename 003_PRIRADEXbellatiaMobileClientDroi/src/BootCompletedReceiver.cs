/*
 * Re-registers alarms for stored scheduled notifications after the device finishes booting. It
 * first loads the database cache and updates the version history, as the other entry points do.
 */
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using PRIRADEX.bellatia.MobileClient.Droid.Service;
using PRIRADEX.bellatia.MobileClient.PersistentStorage;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Models;
using Xamarin.Essentials;

namespace PRIRADEX.bellatia.MobileClient.Droid
{
	[BroadcastReceiver(Enabled=true)]
	[IntentFilter(new[] {Intent.ActionBootCompleted})]
	public class BootCompletedReceiver : BroadcastReceiver
	{
		public override async void OnReceive(Context context, Intent intent)
		{
			PendingResult pendingResult = GoAsync();
			await DatabaseFactory.CurrentDatabase().InitializeCache();

			if (VersionHistory.IsOutdated())
			{
				await VersionHistory.Instance.Update();
			}

			List <ScheduledNotification> notifications = DatabaseFactory.CurrentDatabase().Notifications.ScheduledNotifications.Values.ToList();

			foreach (ScheduledNotification notification in notifications)
			{
				// Only due dates later than now in UTC are rescheduled, with AlarmReceiver as the
				// receiver type; past ones are skipped.
				if (notification.DueDate > System.DateTime.UtcNow)
				{
					NotificationHelper.ScheduleNotification(notification, typeof(AlarmReceiver));
				}
			}

			pendingResult.Finish();
		}
	}
}
