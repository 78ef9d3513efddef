/*
 * A Xamarin.Forms page where the user enters a registration code and a device description, either
 * to create a new code registration or to edit one named by the "registrationId" query parameter.
 * OnAppearing animates the controls in and, for an existing id, fills the view model from the
 * current database and adds a delete toolbar item. Pressing Register checks the code, saves it
 * locally under the same Guid in two tables, and then, if online, asks MobileService to register.
 * `_registrationId` is shared state: it is set by the query property, created on the first save
 * and read by the delete action. `_blockedOffsetTimer` is shared by ShowError and its own tick
 * handler.
 */
using PRIRADEX.bellatia.MobileClient.Helpers;
using PRIRADEX.bellatia.MobileClient.PersistentStorage;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Models;
using PRIRADEX.bellatia.MobileClient.Properties;
using PRIRADEX.bellatia.MobileClient.Registration.Enums;
using PRIRADEX.bellatia.MobileClient.Services;
using PRIRADEX.bellatia.MobileClient.Toolbar;
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PRIRADEX.bellatia.MobileClient.Registration.Code
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [QueryProperty("RegistrationIdString", "registrationId")]
    public partial class CodeRegistration : ContentPage
    {
        /// <summary>
        /// The page is its own binding context, so XAML bindings go through this two-way property
        /// to the current view model.
        /// </summary>
        public static readonly BindableProperty ViewModelProperty = BindableProperty.Create(nameof(ViewModel), typeof(ViewModel), typeof(CodeRegistration), null, BindingMode.TwoWay);
        private Guid? _registrationId;
        /// <summary>
        /// Holds at most one running countdown for a server block; each new ShowError call stops
        /// and discards the previous one.
        /// </summary>
        private Timer _blockedOffsetTimer;

        public ViewModel ViewModel
        {
            get
            {
                return (ViewModel)GetValue(ViewModelProperty);
            }
            set
            {
                SetValue(ViewModelProperty, value);
            }
        }

        public string RegistrationIdString
        {
            set
            {
                // The shell passes the value percent-encoded, so it is unescaped first; text that
                // is not a Guid leaves the id null and the page acts as a new registration.
                _registrationId = Guid.TryParse(Uri.UnescapeDataString(value), out var guid) ? guid : (Guid?)null;
            }
        }

        public CodeRegistration()
        {
            InitializeComponent();
            BindingContext = this;
        }

        protected override async void OnAppearing()
        {
            // Awaited animations run one after another, and each unawaited one runs alongside the
            // next, so each header grows together with its field.
            await lblCodeDescription.ScaleTo(1, Constants.AnimationSpeed,Easing.SinIn);
            lblCodeHeader.ScaleTo(1, Constants.AnimationSpeed, Easing.SinIn);

            await entCode.ScaleTo(1, Constants.AnimationSpeed, Easing.SinIn);
            lblDescriptionHeader.ScaleTo(1, Constants.AnimationSpeed, Easing.SinIn);

            await entDescription.ScaleTo(1, Constants.AnimationSpeed, Easing.SinIn);
            await btnRegister.ScaleTo(1, Constants.AnimationSpeed, Easing.SinIn);

            if (_registrationId != null)
            {
                // Opening an existing registration sets it back to Pending. If the lookup fails,
                // `remarkGroupRegistration` is null, which the description fallback below relies
                // on.
                if (DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.Items.TryGetValue(_registrationId.Value, out var remarkGroupRegistration))
                {
                    remarkGroupRegistration.RegistrationStatus = RegistrationStatus.Pending;
                }

                var code = DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.CodeRegistrations.TryGetValue(_registrationId.Value, out var codeRegistration)
                    ? codeRegistration.Code
                    : string.Empty;

                var deviceDescription = remarkGroupRegistration != null
                                         ? remarkGroupRegistration.DeviceDescription
                                         : string.Empty;

                ViewModel = new ViewModel(code,deviceDescription);

                // The check stops a second delete item from being added each time the page
                // reappears.
                if (!ToolbarItems.Any())
                {
                    ToolbarItems.Add(CreateDeleteToolbarItem());
                }
            }
            else
            {
                ViewModel = new ViewModel(string.Empty, string.Empty);
            }
            base.OnAppearing();
        }

        private async void btnRegister_Clicked(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(ViewModel.Code))
            {
                await ShowError(Properties.Resources.CodeNotEmpty);
                return;
            }

            // Codes are compared with exact string equality. The entry carrying the page's own id
            // is skipped, so saving an edited registration with its unchanged code is allowed.
            if (DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.CodeRegistrations.Any(registration => registration.Value.Code == ViewModel.Code && registration.Value.RegistrationId != _registrationId))
            {
                await DisplayAlert(Properties.Resources.Registration_CodeRegistration, Properties.Resources.CodeRegistrationAlreadyExists, Properties.Resources.OK);
                return;
            }
            if (_registrationId != null)
            {
                // Both tables are keyed by the same registration id, so one id reaches the general
                // record and its code record.
                var registration = DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.Items[_registrationId.Value];
                var codeCodeRegistration = DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.CodeRegistrations[_registrationId.Value];

                registration.DeviceDescription = ViewModel.DeviceDescription;
                codeCodeRegistration.Code = ViewModel.Code;
            }
            else
            {
                // The new id is kept in the field, so a later press updates this registration and
                // does not create a second one.
                _registrationId = Guid.NewGuid();
                await DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.Items.AddOrUpdateAsync(_registrationId.Value, new RemarkGroupRegistration(_registrationId.Value, RegistrationMethod.Code, RegistrationSource.Manual, RegistrationStatus.Pending, DateTime.UtcNow, ViewModel.DeviceDescription, true, string.Empty));
                await DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.CodeRegistrations.AddOrUpdateAsync(_registrationId.Value, new PersistentStorage.Models.CodeRegistration(_registrationId.Value, ViewModel.Code, string.Empty));
            }

            // When offline, the registration stays stored locally as Pending and no server call is
            // made.
            if (MobileClient.Models.ApplicationState.Instance.IsOffline)
            {
                return;
            }

            // IsLoading also blocks the delete action while the server call runs.
            ViewModel.IsLoading = true;
            var result = await MobileService.RegisterWithCode(_registrationId.Value);
            if (result.HasError)
            {
                // Add the delete toolbar item again if it is missing
                if (!ToolbarItems.Any())
                {
                    ToolbarItems.Add(CreateDeleteToolbarItem());
                }
                // BlockedOffset, when present, makes ShowError add a live countdown to the
                // message.
                await ShowError(result.ErrorMessage, result.BlockedOffset);
            }
            else
            {
                // After successful registration, clear all errors if visible
                if (lblRegistrationError.Scale > 0)
                {
                    await HideError();
                }
                // The remark group is looked up with the registration id, and its Id is passed on
                // together with that id.
                await RegistrationManager.CompleteRegistration(DatabaseFactory.CurrentDatabase().RemarkGroups.Items[_registrationId.Value].Id, _registrationId.Value);
            }

            ViewModel.IsLoading = false;
        }

        private void entCode_OnCompleted(object sender, EventArgs e)
        {
            // Pressing return in the code field moves on to the description field.
            entDescription.Focus();
        }

        private void entDescription_OnCompleted(object sender, EventArgs e)
        {
            // Finishing the description runs the same checks and save as the Register button.
            btnRegister_Clicked(sender, e);
        }

        private async Task ShowError(string errorMessage, TimeSpan? offset = null)
        {
            var stringBuilder = new StringBuilder();
            stringBuilder.Append(errorMessage);

            // Stopping the old timer first keeps two countdowns from writing to the label.
            if (_blockedOffsetTimer != null)
            {
                _blockedOffsetTimer.Stop();
                _blockedOffsetTimer.Close();
                _blockedOffsetTimer = null;
            }

            if (offset != null)
            {
                // With the "g" format, an offset of 90 seconds shows as "(0:01:30)", then
                // "(0:01:29)" one tick later. After tick 90 it shows "(0:00:00)", and tick 91 goes
                // negative, so the bare message is shown and the timer is disposed.
                stringBuilder.Append($" ({offset.Value:g})");
                var currentOffset = offset.Value;
                _blockedOffsetTimer = new Timer(1000);
                // System.Timers raises Elapsed on a worker thread, which is why the label update
                // is sent to the main thread.
                _blockedOffsetTimer.Elapsed += async (sender, args) =>
                {
                    currentOffset = currentOffset.Subtract(TimeSpan.FromSeconds(1));
                    var isCurrentOffsetExpired = currentOffset.Ticks < 0;

                    await Device.InvokeOnMainThreadAsync(() => lblRegistrationError.Text = errorMessage + (isCurrentOffsetExpired ? string.Empty : $" ({currentOffset:g})"));

                    if (!isCurrentOffsetExpired)
                    {
                        return;
                    }

                    // Cleanup is skipped if the field is already null.
                    if (_blockedOffsetTimer == null)
                    {
                        return;
                    }

                    _blockedOffsetTimer.Stop();
                    _blockedOffsetTimer.Close();
                    _blockedOffsetTimer = null;
                };

                // AutoReset makes the timer fire every second, and setting Enabled starts it.
                _blockedOffsetTimer.AutoReset = true;
                _blockedOffsetTimer.Enabled = true;
            }

            // The label is hidden at scale 0. Scaling it to 1 shows it, and the success path
            // checks Scale to see whether an error is showing.
            lblRegistrationError.Text = stringBuilder.ToString();
            await lblRegistrationError.ScaleTo(1, Constants.AnimationSpeed, Easing.SinIn);
        }

        private async Task HideError()
        {
            await lblRegistrationError.ScaleTo(0, Constants.AnimationSpeed, Easing.SinIn);
        }

        // Toolbar item
        private ToolbarItem CreateDeleteToolbarItem()
        {
            return ToolbarItemManager.DeleteRegistration(async () =>
            {
                // Deleting is ignored while a request is running or before anything has been
                // saved.
                if (ViewModel.IsLoading || _registrationId == null)
                {
                    return;
                }

                // Display confirmation dialog
                if (!await UserDialog.RemoveRegistration(this, RegistrationMethod.Code))
                {
                    return;
                }

                ViewModel.IsLoading = true;

                // The local record is marked Removed before RegistrationManager is asked to remove
                // the registration.
                DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.Items[_registrationId.Value].RegistrationStatus = RegistrationStatus.Removed;
                await RegistrationManager.RemoveRegistration(_registrationId.Value);
            });
        }
    }
}
