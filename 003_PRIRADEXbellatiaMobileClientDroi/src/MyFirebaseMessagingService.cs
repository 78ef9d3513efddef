/*
 * Handles push-token updates and incoming push messages. Each callback first loads the database
 * cache and updates the version history if it is outdated. A new token is stored when it differs
 * from the saved one, and it is sent to the server once a registration is complete. A message in
 * the foreground only flags that new remark data exists. Otherwise its data fields become a
 * notification, and the reloaded application settings get the OpenUnreadMessages flag.
 */
using Firebase.Messaging;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using PRIRADEX.bellatia.MobileClient.Droid.Service.DependencyService;
using PRIRADEX.bellatia.MobileClient.Models;
using PRIRADEX.bellatia.MobileClient.PersistentStorage;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Enums;

namespace PRIRADEX.bellatia.MobileClient.Droid
{
	[Android.App.Service]
	[Android.App.IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
	[Android.App.IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
	public class MyFirebaseMessagingService : 
#pragma warning disable CS0618
		FirebaseMessagingService
#pragma warning restore CS0618
	{
		public override async void OnNewToken(string token)
		{
			base.OnNewToken(token);

			await DatabaseFactory.CurrentDatabase().InitializeCache();

			if (VersionHistory.IsOutdated())
			{
				await VersionHistory.Instance.Update();
			}

			await SendRegistrationToServer(token);
		}

		public override async void OnMessageReceived(RemoteMessage message)
		{
			base.OnMessageReceived(message);

			await DatabaseFactory.CurrentDatabase().InitializeCache();

			if (VersionHistory.IsOutdated())
			{
				await VersionHistory.Instance.Update();
			}

			// Unlike AlarmReceiver, this check comes after the cache load and version update, so
			// those steps also run for foreground messages.
			if (GlobalVariables.IsInForeground)
			{
				RemarkState.Instance.AreNewInformationAvailable = true;
				
				return;
			}

			IDictionary<string, string> notificationData = message.Data;

			// A message without a data payload produces no notification.
			if(notificationData == null)
			{
				return;
			}
			
			// A missing key gives null. Convert.ToBoolean gives false
			// for null, and throws for text other than "true" or "false" in any case.
			string messageContent = GetValue(notificationData, "message");
			string title = GetValue(notificationData, "title");
			string vibration = GetValue(notificationData, "vibrate");
			string sound = GetValue(notificationData, "sound");
			string lightEnabled = GetValue(notificationData, "lightEnabled");
			string lightValueString = GetValue(notificationData, "lightValue");

			bool vibrate = Convert.ToBoolean(vibration);
			bool useSound = Convert.ToBoolean(sound);
			bool useLight = Convert.ToBoolean(lightEnabled);

			// A missing or empty message shows all data pairs instead, e.g. a payload with only
			// title=Hi and vibrate=true gives the two lines "title=Hi" and "vibrate=true".
			if (!string.IsNullOrEmpty(messageContent))
			{
				CreateNotification(title, messageContent, vibrate, useSound, useLight, lightValueString);
			}
			else
			{
				StringBuilder sb = new StringBuilder();

				foreach (string key in notificationData.Keys)
				{
					sb.AppendLine(key + "=" + notificationData[key]);
				}

				CreateNotification("Unknown message details", sb.ToString(), vibrate, useSound, useLight, lightValueString);
			}
			
			// Settings are reloaded first, so OpenUnreadMessages is set on the current copy.
			await DatabaseFactory.CurrentDatabase().LoadApplicationSettingsAsync(false);
			DatabaseFactory.CurrentDatabase().ApplicationSettings.Flags |= ApplicationSettingsFlags.OpenUnreadMessages;
		}

		private static string GetValue(IDictionary<string, string> data, string key)
		{
			// Returns null for a missing key instead of throwing, as a Dictionary indexer would.
			return data.TryGetValue(key, out string value) ? value : null;
		}

		private static async Task SendRegistrationToServer(string token)
		{
			// An unchanged token is neither stored again nor resent.
			if (DatabaseFactory.CurrentDatabase().Notifications.Settings.NativePushNotificationServiceRegistrationId == token)
			{
				return;
			}

			DatabaseFactory.CurrentDatabase().Notifications.Settings.NativePushNotificationServiceRegistrationId = token;

			// The token is stored even without a completed registration, but it is only sent to
			// the server once a registration exists.
			if (Registration.RegistrationManager.HasAnyCompletedRegistration())
			{
				await new Notification().UpdatePushRegistration();
			}
		}

		private void CreateNotification(string title, 
										string desc,
										bool vibrate,
										bool sound,
										bool useLight,
										string lightValueString)
		{
			// This service is the Android context for the notification, and MainActivity is given
			// as the activity type.
			Service.NotificationHelper.CreateNotification(this,
														typeof(MainActivity), 
														title, 
														desc, 
														vibrate,
														sound,
														useLight,
														lightValueString);
		}
	}
}
