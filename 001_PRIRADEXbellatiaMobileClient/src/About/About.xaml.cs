/*
 * Shows an about page with the app version and buttons that open the licenses page, documentation,
 * website and privacy policy. The page is its own binding context, so the XAML reads the bindable
 * ViewModel property. On first appearance the view model is built from the app version, with " -
 * Dev" added when the app name contains "dev" in any case. The documentation link combines the
 * version's major and minor parts with the stored app language. All external links go through
 * OpenLink, which shows an alert if the link cannot be opened.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using PRIRADEX.bellatia.MobileClient.Toolbar;
using PRIRADEX.bellatia.MobileClient.DependencyServices;
using PRIRADEX.bellatia.MobileClient.Licenses;
using PRIRADEX.bellatia.MobileClient.Essentials;
using PRIRADEX.bellatia.MobileClient.PersistentStorage;

namespace PRIRADEX.bellatia.MobileClient.About
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class About : ContentPage
    {
        public static readonly BindableProperty ViewModelProperty =
           BindableProperty.Create(nameof(ViewModel), typeof(ViewModel), typeof(About));

        public ViewModel ViewModel
        {
            get => (ViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }
        
        public About()
        {
            InitializeComponent();

            BindingContext = this;

            ToolbarItems.Add(ToolbarItemManager.ChangeAppLanguage(this));
        }

        protected override void OnAppearing()
        {
            // The view model is built only once, so later appearances keep the existing instance
            // and its version text.
            if (ViewModel is null)
            {
                var appSuffix = ApplicationInfo.Instance.AppName().ToLower().Contains("dev") ? " - Dev" : string.Empty;

                ViewModel = new ViewModel
                {
                    VersionNumber = $"{ApplicationInfo.Instance.AppVersion()}{appSuffix}"
                };
            }

            base.OnAppearing();
        }

        private void btnLicenses_OnTapped(object sender, EventArgs e)
        {
            var licenses = new Licenses.Licenses();
            NavigationPage.SetHasBackButton(licenses, true);

            Navigation.PushAsync(licenses);
        }

        private async void btnDocumentation_OnTapped(object sender, EventArgs e)
        {
            // For example, "2.3.1 - Dev" splits into "2", "3" and "1 - Dev", which gives "23". The
            // version needs at least one dot so that index 1 exists.
            var appVersion = ViewModel.VersionNumber.Split('.');
            // Any stored language other than "de" falls back to English.
            var lang = DatabaseFactory.CurrentDatabase().ApplicationSettings.ApplicationLanguage == "de" ? "de" : "en";

            var link = string.Format(Constants.Documentation,$"{appVersion[0]}{appVersion[1]}", lang);

            await OpenLink(link, Properties.Resources.Documentation);
        }

        private async void btnWebsite_OnTapped(object sender, EventArgs e)
        {
            await OpenLink(Constants.Website, Properties.Resources.Website);
        }

        private async void btnPrivacyPolicy_OnTapped(object sender, EventArgs e)
        {
            await OpenLink(Constants.PrivacyPolicy, Properties.Resources.PrivacyPolicy);
        }

        private async System.Threading.Tasks.Task OpenLink(string link, string errorTitle)
        {
            // The caller's title tells the user which link failed.
            if (!await EssentialsFactory.CurrentEssentials().TryOpenUriAsync(link))
            {
                await DisplayAlert(errorTitle, Properties.Resources.OpenLinkFailed, Properties.Resources.Cancel);
            }
        }
    }
}
