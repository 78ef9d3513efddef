/*
 * Turns an alarm broadcast into a status-bar notification, but only when the app is not in the
 * foreground. Before reading stored data it loads the database cache and updates the version
 * history if it is outdated, like the other entry points. The alarm id selects a stored scheduled
 * notification for the title and message, and the stored notification settings choose vibration,
 * sound and light.
 */
using System;
using System.Text;
using Android.App;
using Android.Content;
using PRIRADEX.bellatia.MobileClient.Droid.Service;
using PRIRADEX.bellatia.MobileClient.Models;
using PRIRADEX.bellatia.MobileClient.PersistentStorage;

namespace PRIRADEX.bellatia.MobileClient.Droid
{
	[BroadcastReceiver(Enabled=true)]
	[IntentFilter(new[] {"@PACKAGE_NAME@.REMARK_STATUS_CHANGED"})]
	public class AlarmReceiver : BroadcastReceiver
	{
		public override async void OnReceive(Context context, Intent intent)
		{
			// While the app is visible, only the flag is set and no notification is posted.
			if (GlobalVariables.IsInForeground)
			{
				RemarkState.Instance.AreNewInformationAvailable = true;
				
				return;
			}

			// GoAsync keeps the broadcast alive past the awaits until Finish is called at the end;
			// the foreground path returns before this, so it needs no Finish.
			PendingResult pendingResult = GoAsync();
			await DatabaseFactory.CurrentDatabase().InitializeCache();

			if (VersionHistory.IsOutdated())
			{
				await VersionHistory.Instance.Update();
			}

			// -1 is used when the extra is absent; if no stored notification has the id,
			// notification stays null and the defaults below apply.
			int alarmId = intent.GetIntExtra("alarmId", -1);
			DatabaseFactory.CurrentDatabase().Notifications.ScheduledNotifications.TryGetValue(alarmId, out var notification);

			string message = notification == null
								? Properties.Resources.NotificationMessage_Default
								: notification.Message;

			string title = notification == null
							? Constants.NotificationTitle
							: notification.Title;


			bool vibrate = DatabaseFactory.CurrentDatabase().Notifications.Settings.UseVibration;
			bool sound = DatabaseFactory.CurrentDatabase().Notifications.Settings.UseSound;
			bool light = DatabaseFactory.CurrentDatabase().Notifications.Settings.UseLight;
			string lightValue = DatabaseFactory.CurrentDatabase().Notifications.Settings.LightColor;

			if (!string.IsNullOrEmpty(message))
			{
				NotificationHelper.CreateNotification(context, 
														typeof(MainActivity), 
														title, 
														message,
														vibrate,
														sound,
														light,
														lightValue);
			}
			else
			{
				// An empty message is replaced by every intent extra as key=value lines, e.g.
				// "alarmId=3".
				StringBuilder sb = new StringBuilder();

				foreach (string key in intent.Extras.KeySet())
				{
					sb.AppendLine(key + "=" + intent.Extras.Get(key));
				}

				NotificationHelper.CreateNotification(context,
														typeof(MainActivity), 
														"Unknown message details", 
														sb.ToString(),
														vibrate,
														sound,
														light,
														lightValue);
			}

			pendingResult.Finish();
		}
	}
}
