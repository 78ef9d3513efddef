using System;
using System.Threading.Tasks;
using Firebase.Messaging;
using PRIRADEX.bellatia.MobileClient.Droid.Service.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(PRIRADEX.bellatia.MobileClient.Droid.AndroidHelper))]
namespace PRIRADEX.bellatia.MobileClient.Droid
{
	/// <summary>
	/// What the Android services (004) need from the app: the receiver of the reminder alarms and
	/// the Firebase registration token.
	/// </summary>
	public class AndroidHelper : IAndroidHelper
	{
		public Type GetAlarmReceiverType()
		{
			return typeof(AlarmReceiver);
		}

		public async Task<string> GetPnsId()
		{
			return (await FirebaseMessaging.Instance.GetToken())?.ToString();
		}
	}
}
