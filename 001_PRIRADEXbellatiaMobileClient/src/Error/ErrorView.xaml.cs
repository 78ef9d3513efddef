/*
 * Shows an error page for one error kind and lets the user close it or mail its details. The
 * constructor stores the error type, close callback and optional registration id, binds the page
 * to itself and adds a share toolbar item. Each time the page appears, FillViewModel rebuilds the
 * view model, whose detail message depends on the error type. The share action sends
 * ViewModel.ErrorDetailMessage, so it expects the page to have appeared at least once; both it and
 * the Active Directory case look the registration id up in the current database.
 */
using System;
using System.Text;
using PRIRADEX.bellatia.MobileClient.DependencyServices;
using PRIRADEX.bellatia.MobileClient.Error.Enums;
using PRIRADEX.bellatia.MobileClient.Factories;
using PRIRADEX.bellatia.MobileClient.PersistentStorage;
using PRIRADEX.bellatia.MobileClient.Registration.Enums;
using PRIRADEX.bellatia.MobileClient.Registration.Interfaces;
using PRIRADEX.bellatia.MobileClient.Toolbar;
using Xamarin.Forms;

namespace PRIRADEX.bellatia.MobileClient.Error
{
    public partial class ErrorView
    {
        /// <summary>
        /// Optional; when null, the database lookups are skipped, so the mail receiver and the
        /// attribute list stay empty.
        /// </summary>
        private Guid? _registrationId;
        
        public ViewModel ViewModel
        {
            get => (ViewModel)this.GetValue(ViewModelProperty);
            set => this.SetValue(ViewModelProperty, value);
        }
        
        /// <summary>
        /// Backs ViewModel so that XAML bindings are notified when FillViewModel replaces the whole
        /// object.
        /// </summary>
        public static readonly BindableProperty ViewModelProperty =
            BindableProperty.Create(propertyName: "ViewModel", returnType: typeof(ViewModel), declaringType: typeof(ErrorView), defaultBindingMode: BindingMode.TwoWay);
        public Action CloseAction { get; set; }
        
        public ErrorTypes ErrorType { get; set; }
        
        public ErrorView(ErrorTypes errorTypes, Action closeAction, Guid? registrationId = null)
        {
            this.InitializeComponent();
            this.ErrorType = errorTypes;
            this.CloseAction = closeAction;
            _registrationId = registrationId;
            // Makes bindings resolve against this page, so XAML reaches the message and icon
            // through the ViewModel path.
            BindingContext = this;
            ToolbarItems.Add(ToolbarItemManager.Share(() =>
            {
                // Stays empty when there is no id or no matching registration; the mail is still
                // sent, to a single empty-string receiver.
                var receiver = string.Empty;
                if (_registrationId != null && DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.Items.TryGetValue(_registrationId.Value, out var registration))
                {
                    receiver = registration.SupportEmailAddress;
                }

                var receivers = new[]
                {
                    receiver
                };
                Share.Instance.SendMail(receivers, "PRIRADEX-bellatia MobileClient: Error", ViewModel.ErrorDetailMessage);
            }));
        }

        /// <inheritdoc />
        protected override void OnAppearing()
        {
            // Filled before the base call so the bindings already see the new view model when the
            // page is shown.
            this.FillViewModel();
            base.OnAppearing();
        }

        private void BtnClose_OnClicked(object sender, EventArgs e)
        {
            // With no close callback the button does nothing.
            this.CloseAction?.Invoke();
        }
        
        /// <summary>
        /// Every branch sets the same error icon; only the detail text differs between error types.
        /// </summary>
        private void FillViewModel()
        {
            switch (ErrorType)
            {
                case ErrorTypes.ActiveDirectoryErrorUserAttributesNotLoaded:
                {
                    var stb = new StringBuilder();
                    // Only non-blank attribute names are listed; with no id or no Intune
                    // registration for it, the message ends after the heading line.
                    if (this._registrationId != null && DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.IntuneRegistrations.TryGetValue(_registrationId.Value, out var intuneRegistration))
                    {
                        if (!string.IsNullOrWhiteSpace(intuneRegistration.EmailUserAttributeName))
                        {
                            stb.Append($"Email user attribute key: " + intuneRegistration.EmailUserAttributeName + Environment.NewLine);
                        }
                        
                        if (!string.IsNullOrWhiteSpace(intuneRegistration.RemarkGroupUserAttributeName))
                        {
                            stb.Append($"Remark group id user attribute key: " + intuneRegistration.RemarkGroupUserAttributeName + Environment.NewLine);
                        }
                    }
                    
                    this.ViewModel = new ViewModel
                    {
                        ErrorDetailMessage = "Active directory error: user attributes could not be loaded" + Environment.NewLine +
                                                "The following attributes could not be loaded:" + Environment.NewLine +
                                                 stb.ToString(),
                        IconSource = ImageSourceFactory.FromResource("error.png")
                    };
                    break;
                }
                case ErrorTypes.ConfigurationErrorRegistrationNotPossible:
                {
                    // A flags value: each line below reports one flag, so Default|Code gives True,
                    // True and False, with the AzureAd flag shown as the Intune line.
                    var registrationTypes = DependencyService.Get<IRegistration>().GetSupportedRegistrationTypes();
                    
                    this.ViewModel = new ViewModel
                    {
                        ErrorDetailMessage =  "Configuration error: registration not possible" + Environment.NewLine + Environment.NewLine + 
                                              $"Default registration available: {registrationTypes.HasFlag(RegistrationTypes.Default)}" + Environment.NewLine +
                                              $"Code registration available: {registrationTypes.HasFlag(RegistrationTypes.Code)}" + Environment.NewLine +
                                              $"Intune registration available: {registrationTypes.HasFlag(RegistrationTypes.AzureAd)}" + Environment.NewLine + 
                                              "If intune login should be available please check if the required information are provided by the intune mobile app configuration policy",
                        IconSource = ImageSourceFactory.FromResource("error.png")
                    };
                    break;
                }
                // Any other error type gets an empty detail message, so sharing from it mails an
                // empty body.
                default:
                {
                    this.ViewModel = new ViewModel
                    {
                        ErrorDetailMessage = string.Empty,
                        IconSource = ImageSourceFactory.FromResource("error.png")
                    };
                    break;
                }
            }
        }
    }
}
