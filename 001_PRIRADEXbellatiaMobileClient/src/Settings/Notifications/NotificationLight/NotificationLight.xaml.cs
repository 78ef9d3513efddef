/*
 * Settings page for the notification light that binds to itself, builds its view model once from
 * the stored light settings, and writes the on/off toggle back to storage before updating the push
 * registration.
 */
using System;
using Xamarin.Forms;

using PRIRADEX.bellatia.MobileClient.PersistentStorage;
using PRIRADEX.bellatia.MobileClient.Notifications;

namespace PRIRADEX.bellatia.MobileClient.Settings.Notifications.NotificationLight
{
    public partial class NotificationLight : ContentPage
    {
        public static readonly BindableProperty ViewModelProperty = BindableProperty.Create(nameof(ViewModel), typeof(ViewModel), typeof(NotificationLight), null, BindingMode.TwoWay);
        public ViewModel ViewModel
        {
            get => (ViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        public NotificationLight()
        {
            InitializeComponent();

            BindingContext = this;
        }

        protected override void OnAppearing()
        {
            // Only builds when no view model exists, so later appearances keep the values already
            // shown.
            if (ViewModel == null)
            {
                Color pushLightColor = Color.FromHex(DatabaseFactory.CurrentDatabase().Notifications.Settings.LightColor);

                // Colour channels are doubles from 0 to 1 and are scaled to 0–255; for example,
                // 0.5 × 255 = 127.5, which rounds to 128.
                ViewModel = new ViewModel
                {
                    IsEnabled = DatabaseFactory.CurrentDatabase().Notifications.Settings.UseLight,
                    Red = Convert.ToInt32(Math.Round(255 * pushLightColor.R)),
                    Green = Convert.ToInt32(Math.Round(255 * pushLightColor.G)),
                    Blue = Convert.ToInt32(Math.Round(255 * pushLightColor.B)),
                    Alpha = Convert.ToInt32(Math.Round(255 * pushLightColor.A))
                };
            }

            base.OnAppearing();
        }

        void cbxToggleLight_OnToggled(object sender, CheckedChangedEventArgs e)
        {
            // An unchanged value returns early, so no needless re-registration happens.
            if (DatabaseFactory.CurrentDatabase().Notifications.Settings.UseLight == e.Value) return;

            DatabaseFactory.CurrentDatabase().Notifications.Settings.UseLight = e.Value;
            // Called after storing the new value.
            PushNotificationsManager.UpdateRegistrationBundled();
        }
    }
}
