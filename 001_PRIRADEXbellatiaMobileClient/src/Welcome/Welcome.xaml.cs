using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PRIRADEX.bellatia.MobileClient.Essentials;
using PRIRADEX.bellatia.MobileClient.ErrorLogging;
using PRIRADEX.bellatia.MobileClient.PersistentStorage;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Enums;
using PRIRADEX.bellatia.MobileClient.Properties;

namespace PRIRADEX.bellatia.MobileClient.Welcome
{
   public partial class Welcome
   {
      /// <summary>
      /// Read once per process from the current database, so a flag changed later on is not seen by
      /// pages created afterwards.
      /// </summary>
      private static bool IsChangingSendCrashReportsAllowed { get; } =
         !DatabaseFactory.CurrentDatabase().ApplicationSettings.Flags.HasFlag(
            ApplicationSettingsFlags.PreventChangingSendErrorLogs);

      public event EventHandler OnStartRegistration;

      /// <summary>
      /// Initializes a new instance of the <see cref="Welcome"/> class.
      /// </summary>
      public Welcome()
      {
         InitializeComponent();
      }

      /// <summary>
      /// Executed when a <see cref="T:Xamarin.Forms.Page" /> becomes visible.
      /// </summary>
      protected override async void OnAppearing()
      {
         base.OnAppearing();
         cbxAllowSendingCrashReports.IsEnabled = IsChangingSendCrashReportsAllowed;
         // Set after IsEnabled; assigning IsChecked can raise CheckedChanged, which passes the
         // stored value on to CloudLogger.
         cbxAllowSendingCrashReports.IsChecked = DatabaseFactory.CurrentDatabase().ApplicationSettings.SendErrorLogs;

         // Every control starts at Scale 0 in the XAML, so whatever is never scaled here stays
         // invisible.
         await imgLogo.ScaleTo(1, Constants.AnimationSpeed, Easing.SinIn);
         // Not awaited, so the label and the checkbox scale in together; the privacy link and the
         // button then follow one after another.
         lblAllowSendingErrorLogs.ScaleTo(1, Constants.AnimationSpeed, Easing.SinIn);
         await cbxAllowSendingCrashReports.ScaleTo(1, Constants.AnimationSpeed, Easing.SinIn);
         await lblPrivacyPolicy.ScaleTo(1, Constants.AnimationSpeed, Easing.SinIn);
         await btnLetsGo.ScaleTo(1, Constants.AnimationSpeed, Easing.SinIn);
      }

      /// <summary>
      /// Handles the CheckedChanged event of the cbxAllowSendingCrashReports control.
      /// </summary>
      /// <param name="sender">The source of the event.</param>
      /// <param name="e">The <see cref="CheckedChangedEventArgs"/> instance containing the event data.</param>
      private async void cbxAllowSendingCrashReports_OnToggled(object sender, CheckedChangedEventArgs e) =>
         await CloudLogger.SetLoggerStatus(e.Value);

      private async void lblPrivacyPolicy_OnTapped(object sender, EventArgs e)
      {
         if (!await EssentialsFactory.CurrentEssentials().TryOpenUriAsync(Constants.PrivacyPolicy))
         {
            await DisplayAlert(Properties.Resources.PrivacyPolicy, Properties.Resources.OpenLinkFailed, Properties.Resources.Cancel);
         }
      }

      private void btnLetsStart_OnClicked(object sender, EventArgs e)
      {
         // Clears IsFirstStart, so the next start skips this page; only the flag bit changes, and
         // the other bits are left as they are.
         DatabaseFactory.CurrentDatabase().ApplicationSettings.Flags &= ~ApplicationSettingsFlags.IsFirstStart;
         RaiseOnStartRegistration();
      }

      private void RaiseOnStartRegistration()
      {
         // The sender is null, not this page.
         OnStartRegistration?.Invoke(null, EventArgs.Empty);
      }

   }
}
