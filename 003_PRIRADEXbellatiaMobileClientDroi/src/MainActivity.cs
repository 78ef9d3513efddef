/*
 * Hosts the Xamarin.Forms application as the single-instance launcher activity. Before loading the
 * app it prepares the database cache and version history, crash reporting gated by the stored
 * error-log setting, image loading with SVG support, and process-wide handlers that write
 * unhandled exceptions to the local logger. While resumed, it listens for application-restriction
 * changes. It forwards activity results to the authentication library and permission results to
 * Xamarin.Essentials. Back presses are ignored on the first page of registration until a
 * registration is complete.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using PRIRADEX.bellatia.MobileClient.Droid.Service;
using PRIRADEX.bellatia.MobileClient.Factories;
using PRIRADEX.bellatia.MobileClient.PersistentStorage;
using PRIRADEX.bellatia.MobileClient.Registration;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Crashes;
using Xamarin.Essentials;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using static Xamarin.Forms.Forms;
using Color = Xamarin.Forms.Color;
using Debug = System.Diagnostics.Debug;
using Permissions = Xamarin.Essentials.Permissions;

namespace PRIRADEX.bellatia.MobileClient.Droid
{
	[Activity(Icon="@mipmap/icon", Theme="@style/MobileBellatiaClientTheme.Splash", ConfigurationChanges=ConfigChanges.ScreenSize | ConfigChanges.Orientation, MainLauncher=true, LaunchMode=LaunchMode.SingleInstance)]
	public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
	{
		/// <summary>
		/// A single instance is registered in OnResume and unregistered in OnPause, so each
		/// registration has a matching removal.
		/// </summary>
		private readonly BroadcastReceiver _restrictionsChangedReceiver = new RestrictionsChangedReceiver();

		protected override void OnCreate(Bundle bundle)
		{
			AndroidConstants.Activity = this;

			// Replaces the splash theme named in the Activity attribute with the regular theme,
			// before base.OnCreate builds the views.
			SetTheme(Resource.Style.MobileBellatiaClientTheme);

			TabLayoutResource = Resource.Layout.Tabbar;
			ToolbarResource = Resource.Layout.Toolbar;

			base.OnCreate(bundle);

			Xamarin.Essentials.Platform.Init(this, bundle);

			// Blocks OnCreate until the cache is loaded and the version history is current,
			// because the error-log setting read below comes from that database.
			Task.Run(async () => 
			{
				await DatabaseFactory.CurrentDatabase().InitializeCache();

				if (VersionHistory.IsOutdated())
				{
					await VersionHistory.Instance.Update();
				}
			}).Wait();

			AppCenter.Start("<AppCenterAppSecret>",
							typeof(Crashes));

			// Crash reporting is started first and then switched off when sending error logs is
			// disabled in the settings.
			if (!DatabaseFactory.CurrentDatabase().ApplicationSettings.SendErrorLogs)
			{
				Crashes.SetEnabledAsync(false);
			}

			FFImageLoading.Forms.Platform.CachedImageRenderer.Init(true);
			FFImageLoading.ImageService.Instance.Initialize(Svg.SvgHandlerConfig.GetDefault());

			Init(this, bundle);

            // Unhandled errors from the AppDomain, unobserved tasks and the Android runtime all go
            // to LogUnhandledException, each with its own id string.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;
            System.Threading.Tasks.TaskScheduler.UnobservedTaskException += TaskSchedulerOnUnobservedTaskException;
            Android.Runtime.AndroidEnvironment.UnhandledExceptionRaiser += AndroidEnvironmentOnUnhandledExceptionRaiser;

			// Copies a Forms view's ClassId into the native content description; views without a
			// ClassId are left unchanged.
			ViewInitialized += (sender, e) => {
				if (e.View.ClassId != null)
				{
					e.NativeView.ContentDescription = e.View.ClassId;
				}
			};

			LoadApplication(new App());

			// Setting the status bar color needs API level 21 or later, so older devices keep the
			// default bar.
			if((int)Build.VERSION.SdkInt < 21)
			{
				return;
			}
			
			Window.ClearFlags(WindowManagerFlags.TranslucentStatus);
			Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
			Window.SetStatusBarColor(Color.FromHex("#162438").ToAndroid());
		}

		private static void AndroidEnvironmentOnUnhandledExceptionRaiser(object o, RaiseThrowableEventArgs raiseThrowableEventArgs)
		{
			LogUnhandledException(raiseThrowableEventArgs.Exception, "1AE3");
		}

		private static void TaskSchedulerOnUnobservedTaskException(object o, UnobservedTaskExceptionEventArgs unobservedTaskExceptionEventArgs)
		{
			LogUnhandledException(unobservedTaskExceptionEventArgs.Exception, "9267");
		}

		private static void CurrentDomainOnUnhandledException(object o, UnhandledExceptionEventArgs unhandledExceptionEventArgs)
		{
			// ExceptionObject is typed object and may not be an Exception; such values are not
			// logged.
			if (!(unhandledExceptionEventArgs.ExceptionObject is Exception exception))
				return;

			LogUnhandledException(exception, "3824");
		}

		protected override void OnResume()
		{
			base.OnResume();

			var intentFilter = new IntentFilter("android.intent.action.APPLICATION_RESTRICTIONS_CHANGED");
			RegisterReceiver(_restrictionsChangedReceiver, intentFilter);
		}

		protected override void OnPause()
		{
			base.OnPause();
			UnregisterReceiver(_restrictionsChangedReceiver);
		}

		protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);
			// Passes the activity result to the Active Directory authentication library so that a
			// pending sign-in can continue.
			Microsoft.IdentityModel.Clients.ActiveDirectory.AuthenticationAgentContinuationHelper.SetAuthenticationAgentContinuationEventArgs(requestCode, resultCode, data);
		}

		private static void LogUnhandledException(Exception exception, string priradexId)
		{
            ErrorLogging.LocalLogger.LogError(exception, priradexId);
        }

		public override void OnBackPressed()
		{
			// With no completed registration, a single modal that is a NavigationPage on its root
			// page means the back press is ignored; otherwise normal back handling applies.
			if (!RegistrationManager.HasAnyCompletedRegistration() && ApplicationFactory.CurrentShell().Navigation.ModalStack.Count == 1)
			{
				if(ApplicationFactory.CurrentShell().Navigation.ModalStack[0] is Xamarin.Forms.NavigationPage nav && nav.Pages.Count() == 1)
				{
					return;
				}
			}

			base.OnBackPressed();
		}

		public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
		{
			// Xamarin.Essentials needs this result to finish its pending permission requests.
			Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);

			base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
		}
	}
}
