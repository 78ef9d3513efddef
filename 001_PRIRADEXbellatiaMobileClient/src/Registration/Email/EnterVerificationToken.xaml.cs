/*
 * Xamarin.Forms page for the email registration step, where the user types the verification code
 * sent by mail. Shell navigation supplies the registration id as a query property, and OnAppearing
 * animates the controls in, then builds the view model from any code already saved for that
 * registration. Verify saves the upper-cased code locally and confirms it with the mobile service.
 * On error it shows the message, with a live countdown when the server reports a blocking offset;
 * on success it either opens region selection or completes the registration. A toolbar action
 * removes the registration on the server and locally.
 */
using PRIRADEX.bellatia.MobileClient.AppStatusBar;
using PRIRADEX.bellatia.MobileClient.Extensions.Markup;
using PRIRADEX.bellatia.MobileClient.Helpers;
using PRIRADEX.bellatia.MobileClient.LoadingIndicator;
using PRIRADEX.bellatia.MobileClient.Models;
using PRIRADEX.bellatia.MobileClient.PersistentStorage;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Models;
using PRIRADEX.bellatia.MobileClient.Properties;
using PRIRADEX.bellatia.MobileClient.Registration.Enums;
using PRIRADEX.bellatia.MobileClient.Registration.Models;
using PRIRADEX.bellatia.MobileClient.Services;
using PRIRADEX.bellatia.MobileClient.Services.Models;
using PRIRADEX.bellatia.MobileClient.Shell;
using PRIRADEX.bellatia.MobileClient.Toolbar;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PRIRADEX.bellatia.MobileClient.Extensions;

namespace PRIRADEX.bellatia.MobileClient.Registration.Email
{
    [QueryProperty(nameof(RegistrationIdString), "registrationId")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EnterVerificationToken : ContentPage
    {
        #region Private Fields

        /// <summary>
        /// Stays Guid.Empty until Shell assigns RegistrationIdString; OnAppearing, Verify and the
        /// delete action all read it.
        /// </summary>
        private Guid _registrationId;
        /// <summary>
        /// Drives the blocking countdown on the error label; SetVerificationCodeError stops and
        /// replaces it each time it shows an error.
        /// </summary>
        private Timer _blockedOffsetTimer;

        #endregion

        #region Public Properties

        public EnterVerificationTokenViewModel ViewModel
        {
            get { return (EnterVerificationTokenViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        /// <summary>
        /// Write-only: the query value is URL-unescaped and then parsed, so a malformed id makes
        /// Guid.Parse throw during navigation.
        /// </summary>
        public string RegistrationIdString
        {
            set { _registrationId = Guid.Parse(Uri.UnescapeDataString(value)); }
        }

        #endregion

        #region Constructors

        public EnterVerificationToken()
        {
            InitializeComponent();

            // Does nothing while a request is running or if the user declines the confirmation
            // dialog; otherwise it removes the registration on the server first, then marks it
            // Removed in the local database.
            ToolbarItems.Add(ToolbarItemManager.DeleteRegistration(async () =>
            {
                if (ViewModel.IsLoading)
                    return;

                if (!await UserDialog.RemoveRegistration(this, RegistrationMethod.Mail))
                    return;

                ViewModel.IsLoading = true;
                await MobileService.RemoveRegistration(_registrationId);

                DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.Items[_registrationId].RegistrationStatus = RegistrationStatus.Removed;
                await RegistrationManager.RemoveRegistration(_registrationId);
            }));

            // The page is its own binding context, so the XAML binds through the ViewModel
            // bindable property.
            BindingContext = this;
        }

        #endregion

        #region Overrides

        protected override async void OnAppearing()
        {
            // Un-awaited calls let a header scale in together with the control below it, while
            // awaited ones make the next group wait.
            await lblVerificationTokenDescription.ScaleTo(1, Constants.AnimationSpeed, Easing.SinIn);
            lblDeviceIdHeader.ScaleTo(1, Constants.AnimationSpeed, Easing.SinIn);
            await lblDeviceId.ScaleTo(1, Constants.AnimationSpeed, Easing.SinIn);
            lblVerificationTokenHeader.ScaleTo(1, Constants.AnimationSpeed, Easing.SinIn);
            await entVerificationCode.ScaleTo(1, Constants.AnimationSpeed, Easing.SinIn);
            await btnVerify.ScaleTo(1, Constants.AnimationSpeed, Easing.SinIn);

            // Reuses a code saved by an earlier Verify attempt; with no email registration for
            // this id, the entry starts empty.
            var verificationToken = DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.EmailRegistrations.TryGetValue(_registrationId, out var emailRegistration)
                ? emailRegistration.VerificationToken
                : string.Empty;

            // Built only after the animations finish, so the controls scale in before their bound
            // values are filled.
            ViewModel = new EnterVerificationTokenViewModel(_registrationId.GetFirstFragment(), verificationToken);

            base.OnAppearing();
        }

        #endregion

        #region Event Handlers

        private async void Verify_Clicked(object sender, EventArgs e)
        {
            // Blank or whitespace-only input is rejected locally, with no server call and no
            // countdown.
            if (string.IsNullOrWhiteSpace(ViewModel.VerificationToken))
            {
                await SetVerificationCodeError(PRIRADEX.bellatia.MobileClient.Properties.Resources.Registration_VerificationCodeIncorrect);
                return;
            }

            // Stores the upper-cased code before the call so it is shown again when the page
            // reappears, and sends that stored code, as the region step does; the indexer throws
            // if no email registration exists for this id.
            var verificationToken = ViewModel.VerificationToken.ToUpper();
            DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.EmailRegistrations[_registrationId].VerificationToken = verificationToken;
            ViewModel.IsLoading = true;

            var webserviceResultModel = await MobileService.ConfirmMailRegistration(_registrationId, verificationToken);
            if (webserviceResultModel.HasError)
            {
                // IsLoading is cleared only after the error label has finished animating in.
                await SetVerificationCodeError(webserviceResultModel.ErrorMessage, webserviceResultModel.BlockedOffset);
                ViewModel.IsLoading = false;
                return;
            }

            // Hides an error left from an earlier failed attempt; the check skips the animation
            // when the label is already hidden.
            if (lblVerifyError.Scale > 0)
            {
                await lblVerifyError.ScaleTo(0, Constants.AnimationSpeed, Easing.SinIn);
            }

            // A region list (even of one region) needs the user's choice; a completed registration
            // is completed directly.
            if (!webserviceResultModel.IsRegistrationCompleted)
            {
                // Regions travel as a JSON string in the route query, next to the registration id.
                await Xamarin.Forms.Shell.Current.GoToAsync(Routes.RegionSelectionRoute.GetRelativeRoute(
                    new KeyValuePair<string, string>("registrationId", _registrationId.ToString()),
                    new KeyValuePair<string, string>("regions", JsonConvert.SerializeObject(webserviceResultModel.Regions))));

                ViewModel.IsLoading = false;
            }
            else
            {
                // First throws if no remark group refers to this registration.
                await RegistrationManager.CompleteRegistration(DatabaseFactory.CurrentDatabase().RemarkGroups.Items.First(item => item.Value.RegistrationId == _registrationId).Value.Id, _registrationId);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Shows the message right away and, when an offset is given, ticks it down once per second
        /// in the label.
        /// </summary>
        private async Task SetVerificationCodeError(string errorMessage, TimeSpan? offset = null)
        {
            TimeSpan currentOffset;
            var stringBuilder = new StringBuilder();
            stringBuilder.Append(errorMessage);

            if (_blockedOffsetTimer != null)
            {
                _blockedOffsetTimer.Stop();
                _blockedOffsetTimer.Close();
                _blockedOffsetTimer = null;
            }

            if (offset.HasValue)
            {
                // The "g" format turns 90 seconds into "0:01:30".
                stringBuilder.Append($" ({offset.Value:g})");

                currentOffset = offset.Value;

                // Elapsed runs off the UI thread, so each label update is marshalled to the main
                // thread.
                _blockedOffsetTimer = new Timer(1000);
                _blockedOffsetTimer.Elapsed += async (sender, args) =>
                {
                    // With an offset of 2 s, the ticks show 0:00:01, then 0:00:00; on the third
                    // tick the value reaches -1 s, so only the message is shown and the timer
                    // stops.
                    currentOffset = currentOffset.Subtract(TimeSpan.FromSeconds(1));

                    var isCurrentOffsetExpired = currentOffset.Ticks < 0;

                    await Device.InvokeOnMainThreadAsync(() => lblVerifyError.Text = errorMessage + (isCurrentOffsetExpired ? string.Empty : $" ({currentOffset:g})"));

                    if (!isCurrentOffsetExpired)
                        return;

                    if (_blockedOffsetTimer == null)
                        return;

                    _blockedOffsetTimer.Stop();
                    _blockedOffsetTimer.Close();
                    _blockedOffsetTimer = null;
                };

                _blockedOffsetTimer.AutoReset = true;
                _blockedOffsetTimer.Enabled = true;
            }

            // Sets the full text before the first tick, so the starting offset is visible at once.
            lblVerifyError.Text = stringBuilder.ToString();
            await lblVerifyError.ScaleTo(1, Constants.AnimationSpeed, Easing.SinIn);
        }

        #endregion

        #region Xamarin Controls

        /// <summary>
        /// Two-way by default; assigning ViewModel in OnAppearing updates every binding that goes
        /// through it.
        /// </summary>
        public static readonly BindableProperty ViewModelProperty = BindableProperty.Create("ViewModel", typeof(EnterVerificationTokenViewModel), typeof(EnterVerificationToken), null, BindingMode.TwoWay);

        #endregion
    }
}
