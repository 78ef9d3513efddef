/*
 * Collects an email address and a device description for a mail registration, stores them locally,
 * and sends the address to the mobile service. The registration id comes in as a navigation query
 * value. When it is set, OnAppearing reloads the stored values into a new view model and adds a
 * delete toolbar item; otherwise the view model starts empty. SendMail_Clicked creates or updates
 * the local records under that id. When online, it then calls RegisterMail and either shows an
 * error, completes a demo-domain registration directly, or navigates to the confirmation route.
 * ShowError can run a per-second countdown of a blocking offset in the error label.
 */
namespace PRIRADEX.bellatia.MobileClient.Registration.Email
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Text;
    using System.Threading.Tasks;
    using System.Timers;
    using Controls;
    using Helpers;
    using MobileClient.Models;
    using PersistentStorage;
    using PersistentStorage.Models;
    using Properties;
    using Registration.Enums;
    using Services;
    using Services.Models;
    using Shell;
    using Toolbar;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    /// <summary>
    ///     A page used by the user for entering his email.
    /// </summary>
    [QueryProperty("RegistrationIdString", "registrationId")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EnterMail
    {
        /// <summary>
        ///     Bindable Property for <see cref="ViewModel" />
        /// </summary>
        public static readonly BindableProperty ViewModelProperty = BindableProperty.Create(nameof(ViewModel),
            typeof(EnterEmailViewModel), typeof(EnterMail), null, BindingMode.TwoWay);

        /// <summary>
        ///     The Registration Id.
        /// </summary>
        private Guid? _registrationId;

        /// <summary>
        ///     A timer used for showing the current offset.
        /// </summary>
        private Timer _blockedOffsetTimer;

        /// <summary>
        ///     Initializes a new instance of the <see cref="EnterMail" /> class.
        /// </summary>
        public EnterMail()
        {
            this.InitializeComponent();

            // The page is its own binding context, so XAML bindings reach the view model through
            // the ViewModel property, and replacing that property in OnAppearing rebinds the
            // controls.
            this.BindingContext = this;
        }

        /// <summary>
        ///     Gets or sets the view model.
        /// </summary>
        public EnterEmailViewModel ViewModel
        {
            get => (EnterEmailViewModel) this.GetValue(ViewModelProperty);
            set => this.SetValue(ViewModelProperty, value);
        }

        /// <summary>
        ///     Gets or sets the registration id.
        /// </summary>
        public string RegistrationIdString
        {
            // Shell sets this from the "registrationId" query value, which is URL-unescaped before
            // parsing; any value that is not a GUID sets the id to null, and the page then behaves
            // as a first-time entry.
            set => this._registrationId = Guid.TryParse(Uri.UnescapeDataString(value), out var result) ? result : (Guid?) null;
        }

        /// <inheritdoc />
        protected override async void OnAppearing()
        {
            // Awaited animations run one after another, while non-awaited ones start and run
            // alongside the next, so the header and validity image scale in together with the mail
            // entry.
            await this.lblMailDescription.ScaleTo(1, Constants.AnimationSpeed, Easing.SinIn);
            this.lblMailHeader.ScaleTo(1, Constants.AnimationSpeed, Easing.SinIn);
            this.imgValidMail.ScaleTo(1, Constants.AnimationSpeed, Easing.SinIn);
            await this.entMail.ScaleTo(1, Constants.AnimationSpeed, Easing.SinIn);
            this.lblDescriptionHeader.ScaleTo(1, Constants.AnimationSpeed, Easing.SinIn);
            await this.entDescription.ScaleTo(1, Constants.AnimationSpeed, Easing.SinIn);
            await this.btnSendMail.ScaleTo(1, Constants.AnimationSpeed, Easing.SinIn);

            // Navigated from the OnboardingLastItem view
            if (this._registrationId.HasValue)
            {
                // TryGetValue leaves the registration null when the id is not stored, and the
                // device description then falls back to an empty string below.
                DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.Items
                    .TryGetValue(this._registrationId.Value, out var registration);

                // A registration without an email record shows an empty address rather than
                // failing.
                var mail = DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.EmailRegistrations
                    .TryGetValue(this._registrationId.Value, out var emailRegistration)
                    ? emailRegistration.EmailAddress
                    : string.Empty;

                var deviceDescription = registration?.DeviceDescription ?? string.Empty;

                // Already entered the mail address
                this.ViewModel = new EnterEmailViewModel(mail, deviceDescription);

                // Add the delete registration toolbar item
                if (!this.ToolbarItems.Any()) this.ToolbarItems.Add(this.CreateDeleteToolbarItem());
            }
            else
            {
                // Entering the mail address the first time
                this.ViewModel = new EnterEmailViewModel(string.Empty, string.Empty);
            }

            // Because the method is async void, the base call runs only after all awaited
            // animations have finished and the view model is set.
            base.OnAppearing();
        }

        /// <summary>
        ///     Use the entered mail address to verify the registration.
        /// </summary>
        private async void SendMail_Clicked(object sender, EventArgs e)
        {
            // Only an empty or whitespace-only address is rejected here, before anything is
            // written to the database.
            if (string.IsNullOrWhiteSpace(this.ViewModel.MailAddress))
            {
                // Mail field is empty
                await this.ShowError(Properties.Resources.Registration_EmailFormat);
                return;
            }

            if (this._registrationId.HasValue)
            {
                // Registration already exists
                var registration = DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.Items[this._registrationId.Value];

                var mail = DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.EmailRegistrations[this._registrationId.Value];

                registration.DeviceDescription = this.ViewModel.DeviceDescription;
                // Resubmitting puts the registration back to Pending, whatever status it had.
                registration.RegistrationStatus = RegistrationStatus.Pending;
                mail.EmailAddress = this.ViewModel.MailAddress;
            }
            else
            {
                // Registration does not exist yet
                this._registrationId = Guid.NewGuid();

                // The new id is assigned to the field before anything else, so a later click on
                // this page, even after a service error, takes the update branch instead of
                // creating a second registration.
                await DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.Items.AddOrUpdateAsync(this._registrationId.Value,
                    new RemarkGroupRegistration(
                        this._registrationId.Value,
                        RegistrationMethod.Mail,
                        RegistrationSource.Manual,
                        RegistrationStatus.Pending,
                        DateTime.UtcNow,
                        this.ViewModel.DeviceDescription,
                        true,
                        string.Empty));

                // The email record uses the same key as the registration record, which is how
                // OnAppearing and the update branch find both.
                await DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.EmailRegistrations.AddOrUpdateAsync(
                    this._registrationId.Value,
                    new EmailRegistration(
                        this._registrationId.Value,
                        this.ViewModel.MailAddress,
                        string.Empty,
                        string.Empty));
            }

            // When offline, the registration stays stored locally as Pending, and no service call
            // is made.
            if (ApplicationState.Instance.IsOffline) return;

            // While IsLoading is true, the delete toolbar action does nothing.
            this.ViewModel.IsLoading = true;

            var webserviceResultModel = await MobileService.RegisterMail(this._registrationId.Value, this.ViewModel.MailAddress);

            // The delete item is added here as well, because a first-time registration has no
            // toolbar item yet and must still be removable after a failure.
            if (webserviceResultModel.HasError)
            {
                // Display the error
                if (!this.ToolbarItems.Any()) this.ToolbarItems.Add(this.CreateDeleteToolbarItem());
                // A blocked offset from the service starts the countdown in ShowError.
                await this.ShowError(webserviceResultModel.ErrorMessage, webserviceResultModel.BlockedOffset);
            }
            else
            {
                // Hide the error if it was showed
                if (this.lblEmailRegistrationError.Scale > 0) await this.HideError();

                // For the demo domain, the mail is confirmed at once with an empty code, skipping
                // the confirmation page.
                if (webserviceResultModel.IsDemoDomain)
                {
                    // Instant registration, as using the demo domain
                    var confirmationResultModel = await MobileService.ConfirmMailRegistration(this._registrationId.Value, string.Empty);

                    // A refused confirmation stores no remark group, so it is shown like any other
                    // error instead of completing.
                    if (confirmationResultModel.HasError)
                    {
                        // IsLoading is reset before returning, because the return skips the reset
                        // at the end of the method.
                        await this.ShowError(confirmationResultModel.ErrorMessage, confirmationResultModel.BlockedOffset);
                        this.ViewModel.IsLoading = false;
                        return;
                    }

                    // Complete the registration
                    await RegistrationManager.CompleteRegistration(
                        DatabaseFactory.CurrentDatabase().RemarkGroups.Items[this._registrationId.Value].Id,
                        this._registrationId.Value);
                    // Completion ends this path, so the status change and the navigation below are
                    // skipped.
                    return;
                }

                // The status moves to WaitingForVerification before navigating, and the same id
                // goes with the route as the "registrationId" query value.
                DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.Items[this._registrationId.Value].RegistrationStatus =
                    RegistrationStatus.WaitingForVerification;

                await Shell.Current.GoToAsync(Routes.EmailConfirmationRoute.GetRelativeRoute(new[]
                {
                    new KeyValuePair<string, string>("registrationId", this._registrationId.Value.ToString())
                }));
            }

            // Reached after a service error or after navigating to the confirmation route.
            this.ViewModel.IsLoading = false;
        }

        /// <summary>
        ///     Shows an error in the entry list.
        /// </summary>
        /// <param name="errorMessage">The error message.</param>
        /// <param name="offset">The offset, if registration is blocked.</param>
        /// <returns>An awaitable task.</returns>
        private async Task ShowError(string errorMessage, TimeSpan? offset = null)
        {
            // The label text is the message plus the offset in "g" format; for example, an offset
            // of 1 minute 5 seconds gives " (0:01:05)".
            var errorMessageBuilder = new StringBuilder();
            errorMessageBuilder.Append(errorMessage);

            // Any running countdown is stopped and disposed first, so only one timer ever writes
            // to the label. An error without an offset therefore also ends an earlier countdown.
            if (this._blockedOffsetTimer != null)
            {
                this._blockedOffsetTimer.Stop();
                this._blockedOffsetTimer.Close();
                this._blockedOffsetTimer = null;
            }

            if (offset.HasValue)
            {
                errorMessageBuilder.Append($" ({offset.Value:g})");

                var currentOffset = offset.Value;
                // A System.Timers.Timer raises Elapsed off the UI thread, which is why the label
                // update below is marshalled to the main thread.
                this._blockedOffsetTimer = new Timer(1000);
                this._blockedOffsetTimer.Elapsed += async (sender, args) =>
                {
                    // The captured offset counts down by one second per tick. With a 2-second
                    // offset, the first tick shows " (0:00:01)" and the second " (0:00:00)",
                    // because zero is not negative. The third tick reaches -1 s, shows the bare
                    // message and stops the timer.
                    currentOffset = currentOffset.Subtract(TimeSpan.FromSeconds(1));
                    var isCurrentOffsetExpired = currentOffset.Ticks < 0; // Negative offset

                    await Device.InvokeOnMainThreadAsync(
                        () => this.lblEmailRegistrationError.Text = errorMessage + (isCurrentOffsetExpired
                                                                        ? string.Empty
                                                                        : $" ({currentOffset:g})"));

                    if (!isCurrentOffsetExpired) return;

                    // Offset is expired
                    if (this._blockedOffsetTimer == null) return;

                    // Once expired, the timer is stopped, so the label keeps the message without
                    // an offset.
                    this._blockedOffsetTimer.Stop();
                    this._blockedOffsetTimer.Close();
                    this._blockedOffsetTimer = null;
                };
                // AutoReset makes the timer fire every second until it is stopped, and setting
                // Enabled starts it.
                this._blockedOffsetTimer.AutoReset = true;
                this._blockedOffsetTimer.Enabled = true;
            }

            // The label is set at once; later timer ticks overwrite it with the shrinking offset.
            this.lblEmailRegistrationError.Text = errorMessageBuilder.ToString();
            // A scale of 1 makes the error visible; HideError scales it to 0, and SendMail_Clicked
            // checks Scale > 0 to decide whether to hide it.
            await this.lblEmailRegistrationError.ScaleTo(1, Constants.AnimationSpeed, Easing.SinIn);
        }

        /// <summary>
        ///     Hides an error if it is shown.
        /// </summary>
        /// <returns>An awaitable task.</returns>
        private async Task HideError() { await this.lblEmailRegistrationError.ScaleTo(0, Constants.AnimationSpeed, Easing.SinIn); }

        /// <summary>
        ///     Is called when the user has entered the mail address.
        /// </summary>
        private void EntMail_OnCompleted(object sender, EventArgs e) { this.entDescription.Focus(); }

        /// <summary>
        ///     Creates a delete toolbar item for deleting the registration.
        /// </summary>
        /// <returns>The delete toolbar item.</returns>
        private ToolbarItem CreateDeleteToolbarItem()
        {
            return ToolbarItemManager.DeleteRegistration(
                async () =>
                {
                    // Deletion is ignored while a service call is running, or before any
                    // registration has been created on this page.
                    if (this.ViewModel.IsLoading || !this._registrationId.HasValue)
                        return;

                    // If the user declines the dialog, nothing is changed.
                    if (!await UserDialog.RemoveRegistration(this, RegistrationMethod.Mail)) return;

                    this.ViewModel.IsLoading = true;

                    // The service removal runs first; then the local status is set to Removed
                    // before RegistrationManager removes the registration by the same id.
                    await MobileService.RemoveRegistration(this._registrationId.Value);

                    DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.Items[this._registrationId.Value].RegistrationStatus =
                        RegistrationStatus.Removed;

                    await RegistrationManager.RemoveRegistration(this._registrationId.Value);
                });
        }
    }
}
