using Android.Content;
using PRIRADEX.bellatia.MobileClient.DependencyServices;

namespace PRIRADEX.bellatia.MobileClient.Droid
{
	/// <summary>
	/// Registered by MainActivity while it is resumed: when the device management system changes
	/// the app restrictions, they are read and applied again, as on start and resume.
	/// </summary>
	public class RestrictionsChangedReceiver : BroadcastReceiver
	{
		public override async void OnReceive(Context context, Intent intent)
		{
			await ManagedConfiguration.Instance.Parse();
		}
	}
}
