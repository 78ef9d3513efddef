/*
 * Shows a screen whose view model reports whether registration is complete, and routes taps to
 * subpages. The page is its own binding context, so XAML reaches view-model values through the
 * bindable ViewModel property. The flag is recomputed on every appearance, picking up
 * registrations finished elsewhere. Taps push their target page without animation.
 */
using System.Linq;
using PRIRADEX.bellatia.MobileClient.DependencyServices;
using PRIRADEX.bellatia.MobileClient.PersistentStorage;
using PRIRADEX.bellatia.MobileClient.Registration.Enums;
using PRIRADEX.bellatia.MobileClient.Toolbar;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PRIRADEX.bellatia.MobileClient.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Settings : ContentPage
    {
        public static readonly BindableProperty ViewModelProperty = BindableProperty.Create("ViewModel", typeof(ViewModel), typeof(Settings));
        public ViewModel ViewModel
        {
            set => SetValue(ViewModelProperty, value);
            get => (ViewModel) GetValue(ViewModelProperty);
        }

        public Settings()
        {
            InitializeComponent();

            ToolbarItems.Add(ToolbarItemManager.ChangeAppLanguage(this));

            // Because bindings go through the bindable property, assigning a new ViewModel later
            // still updates the bound views.
            BindingContext = this;
        }

        protected override void OnAppearing()
        {
            // A view model assigned from outside is kept; one is created only if none exists when
            // the page first appears.
            if (ViewModel == null)
            {
                ViewModel = new ViewModel();
            }

            // True if any stored registration has Completed status; an empty collection gives
            // false.
            ViewModel.HasCompletedRegistration = DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.Items
                .Any(registration => registration.Value.RegistrationStatus == RegistrationStatus.Completed);

            base.OnAppearing();
        }

        void AppearanceAndLanguage_OnTapped(object sender, System.EventArgs e)
        {
            Navigation.PushAsync(new AppearanceAndLanguage.AppearanceAndLanguage(), false);
        }

        void Notifications_OnTapped(object sender, System.EventArgs e)
        {
            // Without in-app notification settings, the user is sent to the platform's settings
            // screen instead.
            if (Notification.Instance.CanEditNotificationSettings)
                Navigation.PushAsync(new Notifications.Notifications(), false);
            else
                Notification.Instance.OpenNotificationSystemSettings();
        }

        void Extended_OnTapped(object sender, System.EventArgs e)
        {
            Navigation.PushAsync(new Extended.Extended(), false);
        }
    }
}
