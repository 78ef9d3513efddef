/*
 * Settings page for turning crash report sending on or off and for opening the error log screen.
 * The page is its own binding context, so the XAML reaches the view model through the ViewModel
 * bindable property. On first appearance the view model is filled from the current database's
 * application settings. Toggling the check box passes the new value to CloudLogger, while tapping
 * the label flips the same view model flag unless the stored settings forbid changes.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using PRIRADEX.bellatia.MobileClient.Toolbar;
using PRIRADEX.bellatia.MobileClient.ErrorLogging;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Enums;
using PRIRADEX.bellatia.MobileClient.PersistentStorage;
using PRIRADEX.bellatia.MobileClient.Shell;

namespace PRIRADEX.bellatia.MobileClient.Settings.Extended
{
	public partial class Extended : ContentPage
	{
		public static readonly BindableProperty ViewModelProperty = BindableProperty.Create(nameof(ViewModel), typeof(ViewModel), typeof(Extended));
		public ViewModel ViewModel
		{
			get => (ViewModel) GetValue(ViewModelProperty);
			set => SetValue(ViewModelProperty, value);
		}

		/// <summary>
		/// Evaluated once when the page is constructed, so later changes to the stored flags are
		/// not seen by this instance.
		/// </summary>
		private bool IsChangingSendCrashReportsAllowed { get; }
			= !DatabaseFactory.CurrentDatabase().ApplicationSettings
				.Flags.HasFlag(ApplicationSettingsFlags.PreventChangingSendErrorLogs);
		
		public Extended()
		{
			InitializeComponent();

			ToolbarItems.Add(ToolbarItemManager.ChangeAppLanguage(this));

			BindingContext = this;
		}

		protected override void OnAppearing()
		{
			// Built only on first appearance, so returning to the page keeps the current values
			// instead of reloading them from the database.
			if (ViewModel == null)
			{
				ViewModel = new ViewModel()
				{
					AllowSendingCrashReports = DatabaseFactory.CurrentDatabase().ApplicationSettings.SendErrorLogs,
					AllowChangeSendingCrashReports = IsChangingSendCrashReportsAllowed
				};
			}

			base.OnAppearing();
		}

		private async void cbxAllowSendingCrashReports_OnToggled(object sender, CheckedChangedEventArgs e)
		{
			await CloudLogger.SetLoggerStatus(e.Value);
		}

		private void lblAllowSendErrorLogs_OnTapped(object sender, EventArgs e)
		{
			// The label tap honours the same lock as AllowChangeSendingCrashReports, so a locked
			// setting cannot be flipped this way either.
			if (!IsChangingSendCrashReportsAllowed)
				return;

			ViewModel.AllowSendingCrashReports = !ViewModel.AllowSendingCrashReports;
		}

		private async void lblViewErrorLogs_OnTapped(object sender, EventArgs e)
		{
			await Xamarin.Forms.Shell.Current.GoToAsync(Routes.ErrorLogRoute.GetRelativeRoute());
		}
	}
}
