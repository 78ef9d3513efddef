/*
 * Shows one stored registration on a Xamarin.Forms page, chosen by the "registrationId" navigation
 * query value. Each time the page appears, OnAppearing reads the registration, its remark group,
 * its code or email details, the last sync time and the remarks file flags from the current
 * database. It builds a fresh ViewModel from them, and the XAML binds to it through BindingContext
 * = this. Tapping the sync label checks the registration with the service and refreshes the shared
 * Translator timestamp. Tapping remove asks the user first, then Logout calls the service and
 * RegistrationManager.
 */
using System;
using System.Threading.Tasks;
using PRIRADEX.bellatia.MobileClient.Helpers;
using PRIRADEX.bellatia.MobileClient.PersistentStorage;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Models;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Enums;
using PRIRADEX.bellatia.MobileClient.Properties;
using PRIRADEX.bellatia.MobileClient.Registration.Enums;
using PRIRADEX.bellatia.MobileClient.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PRIRADEX.bellatia.MobileClient.Registration.Details
{
    [QueryProperty(nameof(RegistrationIdString), "registrationId")]
    [XamlFilePath("Registration/Details/RegistrationDetails.xaml")]
    public partial class RegistrationDetails : ContentPage
    {
        /// <summary>
        /// Set only through RegistrationIdString. It keys the registration, remarks file and web
        /// service setting lookups, so the query must supply it before OnAppearing runs.
        /// </summary>
        private Guid _registrationId;

        public static readonly BindableProperty ViewModelProperty =
            BindableProperty.Create(propertyName: nameof(ViewModel),
                                    returnType: typeof(ViewModel),
                                    declaringType: typeof(RegistrationDetails),
                                    defaultValue: default(ViewModel));

        public ViewModel ViewModel
        {
            get => (ViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        public string RegistrationIdString
        {
            // The query value arrives URL-encoded, so it is unescaped before parsing. Guid.Parse
            // throws a FormatException if the text is not a Guid.
            set => _registrationId = Guid.Parse(Uri.UnescapeDataString(value));
        }

        public RegistrationDetails()
        {
            InitializeComponent();

            BindingContext = this;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // If the registration or its remark group is missing, the method returns without
            // building a ViewModel, so the page keeps whatever ViewModel it already had.
            if (!DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.Items.TryGetValue(_registrationId, out RemarkGroupRegistration registration))
            {
                return;
            }

            if (!DatabaseFactory.CurrentDatabase().RemarkGroups.Items.TryGetValue(registration.RegistrationId, out RemarkGroup remarkGroup))
            {
                return;
            }

            // Both start empty so the ViewModel can still be built when no code or email detail
            // record exists.
            string code = string.Empty;
            string region = string.Empty;

            // Every method other than Code is handled as email. For Code, code holds the code and
            // region holds its label. For email, code holds the address.
            if (registration.RegistrationMethod == RegistrationMethod.Code)
            {
                if (DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.CodeRegistrations.TryGetValue(registration.RegistrationId, out CodeRegistration codeRegistration))
                {
                    code       = codeRegistration.Code;
                    region     = codeRegistration.Label;
                }
            }
            else
            {
                if (DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.EmailRegistrations.TryGetValue(registration.RegistrationId, out EmailRegistration emailRegistration))
                {
                    code    = emailRegistration.EmailAddress;
                    region  = emailRegistration.Region;
                }
            }

            var lastServiceSynchronizationTimepoint = GetLastServiceSynchronizationTimePoint();

            // The same time point goes both to the shared Translator singleton and to the new
            // ViewModel.
            Translator.Instance.LastServiceSynchronizationTimePoint = lastServiceSynchronizationTimepoint;

            // A licencee that is null, empty or whitespace is shown as "n/a".
            string licencee = remarkGroup.Licencee;

            if (string.IsNullOrWhiteSpace(licencee))
            {
                licencee = "n/a";
            }

            bool remarksFileExists = DatabaseFactory.CurrentDatabase().RemarksFiles.Items.TryGetValue(_registrationId, out RemarksFile remarksFile);

            // The flags are read only when the file record exists. A missing record gives false
            // for both.
            bool remarksFileNotFound     = remarksFileExists && remarksFile.Flags.HasFlag(RemarksFileFlags.IsNotFound);
            bool remarksFileIsIncompatible = remarksFileExists && remarksFile.Flags.HasFlag(RemarksFileFlags.IsIncompatible);

            ViewModel = new ViewModel(registration.RegistrationId,
                licencee,
                region, code, registration.RegistrationMethod,
                registration.AllowLogout, registration.RegisteredOn, lastServiceSynchronizationTimepoint, remarksFileNotFound, remarksFileIsIncompatible);
        }

        /// <summary>
        /// Returns without a prompt when the registration does not allow logout. It also stops if
        /// the user declines the dialog.
        /// </summary>
        private async void RemoveRegistration_OnTapped(object sender, EventArgs e)
        {
            if (!ViewModel.AllowLogout)
            {
                return;
            }

            if (!(await UserDialog.RemoveRegistration(this, ViewModel.RegistrationMethod)))
            {
                return;
            }

            await Logout();
        }

        private async void lblLastServiceSynchronization_OnTapped(object sender, EventArgs e)
        {
            var now = DateTime.UtcNow;

            // A stored sync time later than the current UTC time skips verification.
            // DateTime.MinValue, returned when no setting exists, always passes this check.
            if (ViewModel.LastServiceSynchronizationTimepoint > now)
            {
                return;
            }

            bool isRegistrationValid = await MobileService.VerifyRegistration(ViewModel.RegistrationId);

            // The invalid-registration info is shown only when verification fails and the
            // registration is still stored locally.
            if (!isRegistrationValid && DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.Items.TryGetValue(_registrationId, out RemarkGroupRegistration registration))
            {
                RegistrationManager.ShowRegistrationInvalidInfo(_registrationId, Properties.Resources.RegistrationsRemoved);
            }

            // The time is read again from the database after verification. Only the Translator
            // value is refreshed; the ViewModel keeps the value from OnAppearing.
            Translator.Instance.LastServiceSynchronizationTimePoint = GetLastServiceSynchronizationTimePoint();
        }

        private DateTime GetLastServiceSynchronizationTimePoint()
        {
            // Returns DateTime.MinValue when this registration has no web service setting.
            if (!DatabaseFactory.CurrentDatabase().WebServiceSettings.Items.TryGetValue(_registrationId, out WebServiceSetting webServiceSetting))
            {
                return DateTime.MinValue;
            }

            return webServiceSetting.LastServiceSynchronizationTimestamp;
        }

        private async Task Logout()
        {
            // IsLoading is cleared only on the failure path. On success, the local status is set
            // to Removed before RegistrationManager removes the registration.
            ViewModel.IsLoading = true;

            if (!await MobileService.RemoveRegistration(ViewModel.RegistrationId))
            {
                await DisplayAlert(Properties.Resources.Settings_Info, Properties.Resources.UnexpectedError, Properties.Resources.Cancel);

                ViewModel.IsLoading = false;

                return;
            }

            DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.Items[ViewModel.RegistrationId].RegistrationStatus = RegistrationStatus.Removed;

            await RegistrationManager.RemoveRegistration(ViewModel.RegistrationId);
        }
    }
}
