/*
 * Decides where the user lands when the shell starts or reappears, and reroutes back-button
 * presses and some navigations. NavigateToInitialPage reads persisted application flags and the
 * registration state, then shows a modal welcome flow, the login route, unread remarks or the
 * dashboard. Registration manager events, subscribed in the constructor, clear the navigation
 * stacks and move the user between login and the dashboard. The _welcomePage field is state shared
 * by these methods.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PRIRADEX.bellatia.MobileClient.DependencyServices;
using PRIRADEX.bellatia.MobileClient.Extensions;
using PRIRADEX.bellatia.MobileClient.PersistentStorage;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Enums;
using PRIRADEX.bellatia.MobileClient.Registration;
using PRIRADEX.bellatia.MobileClient.Remarks;
using PRIRADEX.bellatia.MobileClient.Services;
using PRIRADEX.bellatia.MobileClient.Welcome;

namespace PRIRADEX.bellatia.MobileClient.Shell
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AppShell : Xamarin.Forms.Shell
	{
		/// <summary>
		/// Set while the first-start welcome modal is up. A non-null value makes
		/// NavigateToInitialPage return early, so the modal is not pushed a second time.
		/// </summary>
		Welcome.Welcome _welcomePage;

		private string DefaultRoute { get; } = Routes.DashboardRoute.GetAbsoluteRoute();
		private string NotificationRoute { get; } = Routes.NotificationsRoute.GetAbsoluteRoute();
		private string LoginRoute { get; } = Routes.LoginRoute.GetAbsoluteRoute();
		/// <summary>
		/// The registration route nested under the login route. ShowRegistrationPage and
		/// OnBackButtonPressed compare the current location against this exact string.
		/// </summary>
		private string LoginRegistrationRoute { get; } = Routes.LoginRegistrationsRoute.GetAbsoluteRoute(new[] { Routes.LoginRoute.Name });
		private string CategoriesRoute { get; } = Routes.CategoryRoute.GetAbsoluteRoute();

		public AppShell()
		{
			InitializeComponent();
			Navigating += Shell_OnNavigating;

			// Queued on the main thread with navigateToDefaultPage true. OnAppearing also calls
			// NavigateToInitialPage, and _welcomePage keeps the two calls from both pushing the
			// welcome modal.
			Device.BeginInvokeOnMainThread(async () =>
			{
				await NavigateToInitialPage(true);
			});

			SubscribeEvents();
		}

		protected override async void OnAppearing()
		{
			await NavigateToInitialPage();

			base.OnAppearing();
		}

		private void Shell_OnNavigating(object sender, ShellNavigatingEventArgs e)
		{
			if (e.Target.Location.OriginalString == NotificationRoute)
			{
				// When the app can't edit notification settings, the navigation is cancelled and
				// the system settings are opened instead.
				if (!Notification.Instance.CanEditNotificationSettings)
				{
					Notification.Instance.OpenNotificationSystemSettings();
					e.Cancel();
					return;
				}
			}
			else if (e.Current.Location.OriginalString.StartsWith(CategoriesRoute) && !e.Target.Location.OriginalString.StartsWith(CategoriesRoute))
			{
				// Runs only when the user leaves the categories area. The current location starts
				// with CategoriesRoute and the target does not. Confirmation status is updated
				// locally, then the reading confirmation is sent in the background without being
				// awaited.
				DatabaseFactory.CurrentDatabase().Remarks.UpdateRemarksConfirmationStatus();

				new Task<Task>(async () => { await CountService.SendReadingConfirmation(); }).StartAndForget();
			}
		}

		protected override bool OnBackButtonPressed()
		{
			// Pages pushed on the stack use the default back behaviour.
			if (Navigation.NavigationStack.Count > 1)
				return base.OnBackButtonPressed();

			// Anywhere under login, back goes to the registration route instead, and true consumes
			// the press.
			if (CurrentState.Location.OriginalString.StartsWith(LoginRoute))
			{
				if (CurrentState.Location.OriginalString != LoginRegistrationRoute)
					Current.GoToAsync(LoginRegistrationRoute);

				return true;
			}

			if (CurrentState.Location.OriginalString == DefaultRoute)
			{
				base.OnBackButtonPressed();
				// On the dashboard it returns false, so the press is not consumed.
				return false;
			}

			// From any other route, back returns to the dashboard.
			Current.GoToAsync(DefaultRoute);

			return true;
		}

		private async void RegistrationManagerOnUnregister(object sender, Guid e)
		{
			await ShowRegistrationPage();
		}

		private async Task ShowRegistrationPage()
		{
			if (CurrentState.Location.OriginalString == LoginRegistrationRoute)
				return;

			await Navigation.PopToRootAsync();

			// The login route is shown only when no registration has completed.
			if (!RegistrationManager.HasAnyCompletedRegistration())
				await Current.GoToAsync(Routes.LoginRoute.GetAbsoluteRoute());
		}

		private async void RegistrationManagerOnRegister(object sender, EventArgs e)
		{
			if (Navigation.ModalStack.Any())
			{
				try
				{
					await Navigation.PopModalAsync();
				}
				catch (Exception exception)
				{
					// A failed modal pop is logged and swallowed, so the stack reset and redirect
					// below still run.
					ErrorLogging.CloudLogger.LogException(exception, "D211");
				}
			}

			if (Navigation.NavigationStack.Any())
				await Navigation.PopToRootAsync();

			// After a registration, the user leaves the login area for the dashboard.
			if (CurrentState.Location.OriginalString.StartsWith(LoginRoute))
				await GoToAsync(DefaultRoute);
		}

		private async void WelcomePage_OnStartRegistration(object sender, EventArgs e)
		{
			if (Navigation.ModalStack.Any())
				await Navigation.PopModalAsync();

			await ShowRegistrationPage();
			await RegistrationManager.ExecuteAutomaticRegistrations();

			if (_welcomePage == null)
				return;

			// The handler detaches and the field is cleared, so a later first-start check may
			// create a new welcome page.
			_welcomePage.OnStartRegistration -= WelcomePage_OnStartRegistration;
			_welcomePage = null;
		}

		private void SubscribeEvents()
		{
			RegistrationManager.OnUnregister += RegistrationManagerOnUnregister;
			RegistrationManager.OnRegister += RegistrationManagerOnRegister;
		}

		protected async Task NavigateToInitialPage(bool navigateToDefaultPage = false)
		{
			// Checks run in priority order: first start, then missing registration, then the
			// unread flag, then the default.
			if (DatabaseFactory.CurrentDatabase().ApplicationSettings.Flags.HasFlag(ApplicationSettingsFlags.IsFirstStart))
			{
				if (_welcomePage != null)
					return;

				WelcomeRoot shell = new WelcomeRoot();

				_welcomePage = shell.CurrentPage as Welcome.Welcome;

				if (_welcomePage == null)
					return;

				_welcomePage.OnStartRegistration += WelcomePage_OnStartRegistration;

				await Navigation.PushModalAsync(shell);
			}
			else if (!RegistrationManager.HasAnyCompletedRegistration())
				await ShowRegistrationPage();
			else if (DatabaseFactory.CurrentDatabase().ApplicationSettings.Flags.HasFlag(ApplicationSettingsFlags.OpenUnreadMessages))
			{
				await GoToAsync(Routes.UnreadRemarksRoute.GetAbsoluteRoute());
				// The flag is cleared after navigating, so unread remarks open only once.
				DatabaseFactory.CurrentDatabase().ApplicationSettings.Flags &= ~ApplicationSettingsFlags.OpenUnreadMessages;
			}
			else if (navigateToDefaultPage)
				await GoToAsync(DefaultRoute);

			base.OnAppearing();
		}
	}
}
