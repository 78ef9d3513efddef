/*
 * Builds the list of the device's registrations from the local database each time the page appears
 * and routes taps and the add button to the matching registration flow. Each entry is turned into
 * a RegistrationViewModel from its base record plus its method-specific record, then sorted by
 * status and registration date. Intune entries finish here: the Azure AD dependency service logs
 * in, user attributes may supply the remark group id and e-mail, and the mobile service then
 * registers the device. Service failures go through ToggleError, which shows the error label and
 * may run a one-second countdown on the shared _blockedOffsetTimer until the block expires.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using PRIRADEX.bellatia.MobileClient.Error;
using PRIRADEX.bellatia.MobileClient.Error.Enums;
using PRIRADEX.bellatia.MobileClient.Extensions;
using PRIRADEX.bellatia.MobileClient.Factories;
using PRIRADEX.bellatia.MobileClient.PersistentStorage;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Enums;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Models;
using PRIRADEX.bellatia.MobileClient.Registration.Enums;
using PRIRADEX.bellatia.MobileClient.Registration.Interfaces;
using PRIRADEX.bellatia.MobileClient.Registration.Models;
using PRIRADEX.bellatia.MobileClient.Styles;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AppResources = PRIRADEX.bellatia.MobileClient.Properties.Resources;
using KeyValuePair = System.Collections.Generic.KeyValuePair<string, string>;
using Routes = PRIRADEX.bellatia.MobileClient.Shell.Routes;
using Timer = System.Timers.Timer;

namespace PRIRADEX.bellatia.MobileClient.Registration.List
{
    public partial class Registrations
    {
        /// <summary>
        /// Two-way bindable property with a null default; OnAppearing replaces its value with a
        /// fresh ViewModel every time the page is shown.
        /// </summary>
        public static readonly BindableProperty ViewModelProperty =
            BindableProperty.Create("ViewModel", typeof(ViewModel), typeof(Registrations), null, BindingMode.TwoWay);

        /// <summary>
        /// Countdown timer shared between ToggleError and its Elapsed handler; ToggleError stops
        /// and disposes any existing one before creating another.
        /// </summary>
        private Timer _blockedOffsetTimer;
        /// <summary>
        /// Captured once in the constructor, so it holds the shell location at the time the page
        /// was created, not any later navigation.
        /// </summary>
        private readonly string _currentRoute;

        public ViewModel ViewModel
        {
            get => (ViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Registrations"/> class.
        /// </summary>
        public Registrations()
        {
            InitializeComponent();
            // The page is its own binding context, so the XAML binds to the ViewModel property
            // declared above.
            BindingContext = this;

            // The null-conditional chain leaves the field null when the shell has no current state
            // or location.
            _currentRoute = ApplicationFactory.CurrentShell.Invoke().CurrentState?.Location?.OriginalString;
        }

        /// <summary>
        /// The list is rebuilt on every appearance, so registrations added, completed or removed on
        /// other pages show up when the user navigates back.
        /// </summary>
        protected override void OnAppearing()
        {
            var registrations = new System.Collections.Generic.List<RegistrationViewModel>();
            foreach (var rgr in DatabaseFactory.CurrentDatabase.Invoke().RemarkGroupRegistrations.Items)
            {
                // Removed registrations stay in the database but are never listed.
                if (rgr.Value.RegistrationStatus == RegistrationStatus.Removed) continue;

                DatabaseFactory.CurrentDatabase.Invoke().RemarkGroups.Items.TryGetValue(
                    rgr.Value.RegistrationId, out var remarkGroup);

                // The remark group is looked up by registration id; when none is stored, the
                // Licencee text passed to the view model is empty.
                var serviceUrl = remarkGroup == null
                    ? string.Empty
                    : remarkGroup.Licencee;

                // True only when a remarks file record exists, is flagged as not found and has
                // never loaded successfully; a file that loaded once and is missing later is not
                // flagged.
                var fileNotFound = DatabaseFactory.CurrentDatabase.Invoke().RemarksFiles.Items.TryGetValue(
                                       rgr.Value.RegistrationId, out var rf) &&
                                   rf.Flags.HasFlag(RemarksFileFlags.IsNotFound) &&
                                   !rf.Flags.HasFlag(RemarksFileFlags.IsLoadedSuccessfullyAtLeastOnce);

                RegistrationViewModel registrationViewModel;
                switch (rgr.Value.RegistrationMethod)
                {
                    case RegistrationMethod.Code:
                        // A Code registration without its code record is dropped from the list,
                        // because continue skips the Add below; the Mail and Intune branches do
                        // the same.
                        if (!DatabaseFactory.CurrentDatabase.Invoke().RemarkGroupRegistrations.CodeRegistrations
                                .TryGetValue(
                                    rgr.Value.RegistrationId, out var cr)) continue;

                        // For code registrations the last two arguments are the label and the
                        // code; the mail branch passes region and address instead, and the Intune
                        // branch passes an empty string and the address.
                        registrationViewModel = new RegistrationViewModel(
                            rgr.Value.RegistrationId,
                            rgr.Value.RegistrationStatus,
                            rgr.Value.RegistrationMethod,
                            fileNotFound,
                            rgr.Value.RegisteredOn,
                            serviceUrl,
                            cr.Label,
                            cr.Code);
                        break;
                    case RegistrationMethod.Mail:
                        if (!DatabaseFactory.CurrentDatabase.Invoke().RemarkGroupRegistrations.EmailRegistrations
                                .TryGetValue(
                                    rgr.Value.RegistrationId, out var er)) continue;

                        registrationViewModel = new RegistrationViewModel(
                            rgr.Value.RegistrationId,
                            rgr.Value.RegistrationStatus,
                            rgr.Value.RegistrationMethod,
                            fileNotFound,
                            rgr.Value.RegisteredOn,
                            serviceUrl,
                            er.Region,
                            er.EmailAddress);
                        break;
                    case RegistrationMethod.Intune:
                        if (!DatabaseFactory.CurrentDatabase.Invoke().RemarkGroupRegistrations.IntuneRegistrations
                                .TryGetValue(
                                    rgr.Value.RegistrationId, out var intuneRegistration)) continue;

                        registrationViewModel = new RegistrationViewModel(
                            rgr.Value.RegistrationId,
                            rgr.Value.RegistrationStatus,
                            rgr.Value.RegistrationMethod,
                            fileNotFound,
                            rgr.Value.RegisteredOn,
                            serviceUrl,
                            string.Empty,
                            intuneRegistration.EmailAddress);
                        break;
                    // Registrations with any other method are still listed, with empty texts in
                    // both method-specific slots.
                    default:
                        registrationViewModel = new RegistrationViewModel(
                            rgr.Value.RegistrationId,
                            rgr.Value.RegistrationStatus,
                            rgr.Value.RegistrationMethod,
                            fileNotFound,
                            rgr.Value.RegisteredOn,
                            serviceUrl,
                            string.Empty,
                            string.Empty);
                        break;
                }

                registrations.Add(registrationViewModel);
            }

            // The enum value of the status sorts first and RegisteredOn breaks ties, both
            // ascending; two entries with equal status appear oldest first.
            ViewModel = new ViewModel
            {
                Registrations = registrations.OrderBy(registration => registration.RegistrationStatus)
                    .ThenBy(registration => registration.RegisteredOn).ToList()
            };

            base.OnAppearing();
        }

        #region Events

        /// <summary>
        /// Offers only the registration types the platform service reports; selecting one navigates
        /// to that flow's route.
        /// </summary>
        private async void AddRegistration_OnClicked(object sender, EventArgs e)
        {
            var supportedRegistrationTypes =
                DependencyService.Get<IRegistration>().GetSupportedRegistrationTypes();
            // With no supported type, an error page is pushed whose back button is hidden, so it
            // closes only through its pop callback.
            if (supportedRegistrationTypes == RegistrationTypes.None)
            {
                var errorView = new ErrorView(ErrorTypes.ConfigurationErrorRegistrationNotPossible, async () =>
                    await Navigation.PopAsync());
                NavigationPage.SetHasBackButton(errorView, false);

                await Navigation.PushAsync(errorView);

                return;
            }

            var buttonsList = new System.Collections.Generic.List<string>();
            // The Default flag is what enables the mail option; no Intune option is offered from
            // this sheet.
            if (supportedRegistrationTypes.HasFlag(RegistrationTypes.Default))
                buttonsList.Add(AppResources.Registration_Mail);

            if (supportedRegistrationTypes.HasFlag(RegistrationTypes.Code))
                buttonsList.Add(AppResources.Registration_CodeRegistration);

            var action = await DisplayActionSheet(
                AppResources.AddRegistration,
                AppResources.Cancel,
                null,
                buttonsList.ToArray());

            // A null result from the sheet is treated the same as Cancel.
            if (action == AppResources.Cancel || action == null) return;

            if (action == AppResources.Registration_Mail)
                await Xamarin.Forms.Shell.Current.GoToAsync(Routes.EmailRoute.GetRelativeRoute());
            else if (action == AppResources.Registration_CodeRegistration)
                await Xamarin.Forms.Shell.Current.GoToAsync(Routes.CodeRoute.GetRelativeRoute());
        }

        /// <summary>
        /// Completed registrations open their details page; unfinished ones reopen the step where
        /// their flow stopped.
        /// </summary>
        private async void lsvRegistrations_OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item == null) return;

            //Deselect Item
            if (sender is ListView listView) listView.SelectedItem = null;

            // The cast assumes every list item is a RegistrationViewModel, as built in
            // OnAppearing.
            var selectedRegistration = (RegistrationViewModel)e.Item;
            if (selectedRegistration.RegistrationStatus == RegistrationStatus.Completed)
            {
                await Xamarin.Forms.Shell.Current.GoToAsync(Routes.RegistrationDetailsRoute.GetRelativeRoute(
                    new KeyValuePair("registrationId", selectedRegistration.RegistrationId.ToString())));
            }
            else
            {
                // Status is read again from the database because the tapped view model may be
                // stale; if the entry is gone or has completed since the list was built, the tap
                // does nothing.
                if (!DatabaseFactory.CurrentDatabase.Invoke().RemarkGroupRegistrations.Items.TryGetValue(
                        selectedRegistration.RegistrationId, out var registration) ||
                    registration.RegistrationStatus == RegistrationStatus.Completed) return;

                if (registration.RegistrationMethod == RegistrationMethod.Mail)
                {
                    // The e-mail form is pushed first, so going back from the confirmation page
                    // lands on the form for the same registration.
                    await Xamarin.Forms.Shell.Current.GoToAsync(Routes.EmailRoute.GetRelativeRoute(
                        new KeyValuePair("registrationId",
                            selectedRegistration.RegistrationId.ToString())));

                    // Only registrations still waiting for verification go on to the confirmation
                    // page.
                    if (registration.RegistrationStatus == RegistrationStatus.WaitingForVerification)
                        await Xamarin.Forms.Shell.Current.GoToAsync(Routes.EmailConfirmationRoute.GetRelativeRoute(
                            new KeyValuePair("registrationId",
                                selectedRegistration.RegistrationId.ToString())));
                }
                else if (registration.RegistrationMethod == RegistrationMethod.Code)
                {
                    await Xamarin.Forms.Shell.Current.GoToAsync(Routes.CodeRoute.GetRelativeRoute(
                        new KeyValuePair("registrationId",
                            selectedRegistration.RegistrationId.ToString())));
                }
                else if (registration.RegistrationMethod == RegistrationMethod.Intune)
                {
                    // Intune registrations are resumed directly on this page instead of navigating
                    // elsewhere.
                    await RegisterWithAzureActiveDirectory(registration.RegistrationId);
                }
            }
        }

        /// <summary>
        /// Returns quietly when either the base record or the Intune record for the id is missing.
        /// </summary>
        private async Task RegisterWithAzureActiveDirectory(Guid registrationId)
        {
            var azureRegistrationDependencyService = DependencyService.Get<IAzureAdRegistration>();

            if (!DatabaseFactory.CurrentDatabase.Invoke().RemarkGroupRegistrations.Items.TryGetValue(registrationId,
                    out var pendingIntuneRemarkGroupRegistration) || pendingIntuneRemarkGroupRegistration == null)
            {
                return;
            }

            if (!DatabaseFactory.CurrentDatabase.Invoke().RemarkGroupRegistrations.IntuneRegistrations
                    .TryGetValue(registrationId, out var pendingIntuneRegistration))
            {
                return;
            }

            // Login uses the application id, redirect URI and tenant stored on the pending Intune
            // registration.
            var intuneRegistrationResult = await azureRegistrationDependencyService.Login(
                pendingIntuneRegistration.IntuneApplicationId,
                pendingIntuneRegistration.IntuneRedirectUri,
                pendingIntuneRegistration.TenantId);

            // A failed login only shows the error label; IsLoading has not been set yet, so
            // nothing needs resetting.
            if (intuneRegistrationResult.IsSuccessful == false)
            {
                var message = $"{AppResources.RegistrationIncomplete} {AppResources.PleaseTryAgain}";
                await ToggleError(true, message);

                return;
            }

            // The token and the tenant returned by the login overwrite the values on the stored
            // Intune record.
            pendingIntuneRegistration.AccessToken = intuneRegistrationResult.AccessToken;
            pendingIntuneRegistration.AccessTokenType = intuneRegistrationResult.AccessTokenType;
            pendingIntuneRegistration.TenantId = intuneRegistrationResult.TenantId;

            ViewModel.IsLoading = true;

            // Either attribute name may be blank; blank names are filtered out before deciding
            // whether attributes must be fetched.
            var intuneRegistrationUserAttributes = new System.Collections.Generic.List<string>
            {
                pendingIntuneRegistration.EmailUserAttributeName,
                pendingIntuneRegistration.RemarkGroupUserAttributeName
            };

            var nonEmptyIntuneRegisterUserAttributes = intuneRegistrationUserAttributes
                .Where(key => !string.IsNullOrWhiteSpace(key))
                .ToList();

            // With neither attribute configured, no user-attribute request is made and
            // registration continues with whatever remark group id is already stored.
            if (!nonEmptyIntuneRegisterUserAttributes.Any())
            {
                if (pendingIntuneRemarkGroupRegistration.RemarkGroupId != null)
                {
                    await RegisterManagedDeviceForRemarkGroup(
                        pendingIntuneRegistration.RegistrationId,
                        pendingIntuneRemarkGroupRegistration.RemarkGroupId.Value,
                        string.Empty);
                }
                else
                {
                    await RegisterManagedIntuneDevice(pendingIntuneRegistration.RegistrationId);
                }

                return;
            }

            var userAttributes = await azureRegistrationDependencyService.GetUserAttributes(
                intuneRegistrationResult.AccessToken,
                intuneRegistrationResult.AccessTokenType);

            // Blank attribute text pushes an error page carrying the registration id, with its
            // back button hidden.
            if (string.IsNullOrWhiteSpace(userAttributes))
            {
                var errorView = new ErrorView(ErrorTypes.ActiveDirectoryErrorUserAttributesNotLoaded,
                    async () => await Navigation.PopAsync(),
                    pendingIntuneRegistration.RegistrationId);
                NavigationPage.SetHasBackButton(errorView, false);

                await Navigation.PushAsync(errorView);

                return;
            }

            // JObject.Parse throws if the returned text is not a JSON object.
            var userAttributesJObject = JObject.Parse(userAttributes);

            // The remark group id is replaced only when the attribute parses as a Guid; otherwise
            // any id already stored is kept.
            if (!string.IsNullOrWhiteSpace(pendingIntuneRegistration.RemarkGroupUserAttributeName) &&
                Guid.TryParse(
                    GetUserAttributeValue(pendingIntuneRegistration.RemarkGroupUserAttributeName,
                        userAttributesJObject),
                    out var remarkGroupId))
            {
                // Written straight into the database entry, so the check below reads the updated
                // value.
                DatabaseFactory.CurrentDatabase.Invoke().RemarkGroupRegistrations
                    .Items[pendingIntuneRegistration.RegistrationId].RemarkGroupId = remarkGroupId;
            }

            // The stored address is replaced only when the attribute yields a non-blank value.
            if (!string.IsNullOrWhiteSpace(pendingIntuneRegistration.EmailUserAttributeName))
            {
                var email = GetUserAttributeValue(pendingIntuneRegistration.EmailUserAttributeName,
                    userAttributesJObject);

                if (!string.IsNullOrWhiteSpace(email))
                    pendingIntuneRegistration.EmailAddress = email;
            }

            // Reads the remark group id again so that a value set from user attributes just above
            // decides which registration call is made.
            if (DatabaseFactory.CurrentDatabase.Invoke().RemarkGroupRegistrations
                    .Items[pendingIntuneRegistration.RegistrationId].RemarkGroupId != null)
            {
                await RegisterManagedDeviceForRemarkGroup(
                    pendingIntuneRegistration.RegistrationId,
                    DatabaseFactory.CurrentDatabase.Invoke().RemarkGroupRegistrations
                        .Items[pendingIntuneRegistration.RegistrationId].RemarkGroupId.Value,
                    string.Empty);
            }
            else
            {
                await RegisterManagedIntuneDevice(pendingIntuneRegistration.RegistrationId);
            }
        }

        /// <summary>
        /// Returns an empty string when the key is absent or its value is blank or whitespace; for
        /// attributes {"mail":"  "} and key "mail" the result is "".
        /// </summary>
        public static string GetUserAttributeValue(string key, JObject userAttributes)
        {
            if (userAttributes[key] == null) return string.Empty;

            var value = userAttributes.GetValue<string>(key);

            return string.IsNullOrWhiteSpace(value) ? string.Empty : value;
        }

        /// <summary>
        /// ToggleError returns false on a service error, which ends the method after the error
        /// label is shown.
        /// </summary>
        private async Task RegisterManagedIntuneDevice(Guid registrationId)
        {
            var webserviceResult = await Services.MobileService.RegisterManagedDevice(registrationId);

            if (!await ToggleError(webserviceResult.HasError, webserviceResult.ErrorMessage,
                    webserviceResult.BlockedOffset)) return;

            // With more than one region the user must choose, so the regions are serialized to
            // JSON and passed as a route parameter; with zero or one region registration completes
            // directly.
            if (webserviceResult.Regions.Count() > 1)
            {
                await Xamarin.Forms.Shell.Current.GoToAsync(Routes.RegionSelectionRoute.GetRelativeRoute(
                    new KeyValuePair("registrationId", registrationId.ToString()),
                    new KeyValuePair("regions",
                        JsonConvert.SerializeObject(webserviceResult.Regions))));

                ViewModel.IsLoading = false;

                return;
            }

            // The remark group to complete is looked up by registration id in the database.
            await RegistrationManager.CompleteRegistration(
                DatabaseFactory.CurrentDatabase.Invoke().RemarkGroups.Items[registrationId].Id,
                registrationId);
        }

        /// <summary>
        /// An empty loadingText leaves the loading text already on the view model unchanged.
        /// </summary>
        private async Task RegisterManagedDeviceForRemarkGroup(Guid registrationId, Guid remarkGroupId,
            string loadingText)
        {
            ViewModel.IsLoading = true;
            if (!string.IsNullOrWhiteSpace(loadingText)) ViewModel.LoadingText = loadingText;

            var webserviceResult =
                await Services.MobileService.RegisterManagedDeviceForRemarkgroup(remarkGroupId, registrationId);

            // On error the loading state is cleared here as well, so the spinner stops whichever
            // way the call ends.
            if (!await ToggleError(webserviceResult.HasError, webserviceResult.ErrorMessage,
                    webserviceResult.BlockedOffset))
            {
                ViewModel.IsLoading = false;
                return;
            }

            await RegistrationManager.CompleteRegistration(remarkGroupId, registrationId);

            ViewModel.IsLoading = false;
        }

        /// <summary>
        /// Same sequence as the remark group variant, but the remark group for completion is looked
        /// up by registration id after the code registration call.
        /// </summary>
        private async Task RegisterManagedDeviceWithCode(Guid registrationId, string loadingText)
        {
            ViewModel.IsLoading = true;
            if (!string.IsNullOrWhiteSpace(loadingText)) ViewModel.LoadingText = loadingText;

            var webserviceResult = await Services.MobileService.RegisterWithCode(registrationId);

            if (!await ToggleError(webserviceResult.HasError, webserviceResult.ErrorMessage,
                    webserviceResult.BlockedOffset))
            {
                ViewModel.IsLoading = false;
                return;
            }

            await RegistrationManager.CompleteRegistration(
                DatabaseFactory.CurrentDatabase.Invoke().RemarkGroups.Items[registrationId].Id,
                registrationId);

            ViewModel.IsLoading = false;
        }

        /// <summary>
        /// Returns true when there is no error, after hiding the label, and false after showing it;
        /// callers continue only on true.
        /// </summary>
        private async Task<bool> ToggleError(bool hasError, string errorMessage, TimeSpan? offset = null)
        {
            if (hasError)
            {
                var errorBuilder = new StringBuilder();
                errorBuilder.Append(errorMessage);

                // Any running countdown is stopped first so two timers never write to the label at
                // once.
                if (_blockedOffsetTimer != null)
                {
                    _blockedOffsetTimer.Stop();
                    _blockedOffsetTimer.Close();
                    _blockedOffsetTimer = null;
                }

                if (offset != null)
                {
                    // The "g" format prints a 90-second offset as "0:01:30".
                    errorBuilder.Append(string.Format(" ({0:g})", offset.Value));

                    // Local copy captured by the Elapsed handler and decremented on each tick,
                    // leaving the offset argument unchanged.
                    var currentOffset = offset.Value;

                    _blockedOffsetTimer = new Timer(1000);
                    _blockedOffsetTimer.Elapsed += async (sender, args) =>
                    {
                        // With a 3-second offset the label shows 0:00:02, 0:00:01 and 0:00:00 on
                        // the first three ticks; on the fourth the value is negative, so the bare
                        // message is shown and the timer is disposed.
                        currentOffset = currentOffset.Subtract(TimeSpan.FromSeconds(1));
                        var isCurrentOffsetExpired = currentOffset.Ticks < 0;

                        // System.Timers.Timer raises Elapsed on a thread-pool thread, so the label
                        // update is marshalled to the main thread.
                        await Device.InvokeOnMainThreadAsync(() => lblError.Text = errorMessage +
                            (isCurrentOffsetExpired ? string.Empty : string.Format(" ({0:g})", currentOffset)));

                        // While time remains the timer keeps running; the null check skips
                        // disposal when the field has already been cleared.
                        if (!isCurrentOffsetExpired || _blockedOffsetTimer == null) return;

                        _blockedOffsetTimer.Stop();
                        _blockedOffsetTimer.Close();
                        _blockedOffsetTimer = null;
                    };
                    _blockedOffsetTimer.AutoReset = true;
                    _blockedOffsetTimer.Enabled = true;
                }

                // The label first shows the full offset; the timer then rewrites it once per
                // second.
                lblError.Text = errorBuilder.ToString();
                ViewModel.IsLoading = false;
                lblError.IsVisible = true;
                // The label is revealed by scaling it to full size; ResetError scales it back to
                // zero.
                await lblError.ScaleTo(1, Constants.AnimationSpeed, Easing.SinIn);

                return false;
            }

            // No error: the label is hidden before the caller continues.
            await ResetError();
            return true;
        }

        /// <summary>
        /// A scale of zero or less means the label is already hidden, so the animation is skipped.
        /// </summary>
        private async Task ResetError()
        {
            if (lblError.Scale <= 0) return;

            await lblError.ScaleTo(0, Constants.AnimationSpeed, Easing.SinIn);
            lblError.IsVisible = false;
        }

        #endregion
    }
}
