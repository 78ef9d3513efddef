/*
 * Settings page for the app's theme and language that binds to itself and lazily builds its view
 * model from the stored theme on first appearance; tap handlers open the change dialogs, and only
 * the theme dialog's callback refreshes the view model afterward.
 */
using System;
using PRIRADEX.bellatia.MobileClient.Extensions.Markup;
using PRIRADEX.bellatia.MobileClient.Helpers;
using PRIRADEX.bellatia.MobileClient.PersistentStorage;
using PRIRADEX.bellatia.MobileClient.Themes.Models;
using PRIRADEX.bellatia.MobileClient.Toolbar;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PRIRADEX.bellatia.MobileClient.Settings.AppearanceAndLanguage
{
    public partial class AppearanceAndLanguage : ContentPage
    {
        public static readonly BindableProperty ViewModelProperty =
            BindableProperty.Create(nameof(ViewModel), typeof(ViewModel), typeof(AppearanceAndLanguage), default(ViewModel), BindingMode.TwoWay);

        public ViewModel ViewModel
        {
            get => (ViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }
        
        public AppearanceAndLanguage()
        {
            InitializeComponent ();
            
            ToolbarItems.Add(ToolbarItemManager.ChangeAppLanguage(this));
            
            // The page is its own binding context, so XAML bindings reach the theme through the
            // ViewModel property.
            BindingContext = this;
        }
        
        protected override void OnAppearing()
        {
            // A view model that already exists is kept, so later appearances do not re-read the
            // stored theme.
            if (ViewModel == null)
            {
                ViewModel = new ViewModel()
                {
                    Theme = DatabaseFactory.CurrentDatabase().ApplicationSettings.Theme
                };
            }
            
            base.OnAppearing();
        }
        
        private async void EditTheme_OnTapped(object sender, EventArgs e)
        {
            // The callback re-reads the stored theme so the shown value follows the dialog's
            // change.
            await UserDialog.ChangeTheme(this, () =>
            {
                ViewModel.Theme = DatabaseFactory.CurrentDatabase().ApplicationSettings.Theme;
            });
        }

        private async void EditAppLanguage_OnTapped(object sender, EventArgs e)
        {
            // The language dialog gets no callback, so nothing on this page is refreshed here.
            await UserDialog.ChangeAppLanguage(this);
        }
    }
}
