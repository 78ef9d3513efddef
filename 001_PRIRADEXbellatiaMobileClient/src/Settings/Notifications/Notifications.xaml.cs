/*
 * Shows the notification settings page and keeps its toggles in step with the stored notification
 * settings. On first appearance a view model is built from the current database's vibration and
 * sound flags. The toggle handlers write each change back to those settings and then call the
 * bundled push-registration update. On iOS, sound can only be changed while vibration is on, so
 * turning vibration off there also clears sound.
 */
using System;
using PRIRADEX.bellatia.MobileClient.Factories;
using PRIRADEX.bellatia.MobileClient.Notifications;
using PRIRADEX.bellatia.MobileClient.PersistentStorage;
using PRIRADEX.bellatia.MobileClient.Toolbar;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PRIRADEX.bellatia.MobileClient.Settings.Notifications
{
    public partial class Notifications : ContentPage
    {
        /// <summary>
        /// Defaults to two-way binding, so UI bindings to the view model can write back to this
        /// property.
        /// </summary>
        public static readonly BindableProperty ViewModelProperty = BindableProperty.Create(propertyName: nameof(ViewModel), returnType: typeof(ViewModel), declaringType: typeof(Notifications), defaultValue: default(ViewModel), defaultBindingMode: BindingMode.TwoWay);

        public ViewModel ViewModel
        {
            get => (ViewModel) GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        public Notifications()
        {
            InitializeComponent();

            ToolbarItems.Add(ToolbarItemManager.ChangeAppLanguage(this));

            // The page is its own binding context, so bindings resolve against ViewModel.
            BindingContext = this;
        }

        /// <inheritdoc />
        protected override void OnAppearing()
        {
            // The view model is created only once; later appearances keep the existing instance
            // and do not re-read the database.
            if (ViewModel == null)
            {
                bool useVibration = DatabaseFactory.CurrentDatabase().Notifications.Settings.UseVibration;

                // For example, on iOS with vibration off, CanChangeSound is false; on other
                // platforms it is always true.
                ViewModel = new ViewModel
                {
                    VibrationEnabled = useVibration,
                    CanChangeVibration = true,
                    SoundEnabled = DatabaseFactory.CurrentDatabase().Notifications.Settings.UseSound,
                    CanChangeSound = !DeviceFactory.IsIos || useVibration,
                    CanChangeLight = DeviceFactory.IsAndroid
                };
            }

            base.OnAppearing();
        }

        private void cbxToggleVibration_OnToggled(object sender, CheckedChangedEventArgs e)
        {
            // Returns early when the stored value already matches, so an unchanged value triggers
            // no registration update.
            if (DatabaseFactory.CurrentDatabase().Notifications.Settings.UseVibration == e.Value)
            {
                return;
            }

            DatabaseFactory.CurrentDatabase().Notifications.Settings.UseVibration = e.Value;

            // Enable or disable the sound toggle
            bool on = !DeviceFactory.IsIos || e.Value;
            // On iOS, turning vibration off gives on = false, which locks sound and forces it off
            // in both storage and view model.
            ViewModel.CanChangeSound = on;

            if (!on)
            {
                DatabaseFactory.CurrentDatabase().Notifications.Settings.UseSound = false;
                ViewModel.SoundEnabled = false;
            }

            // Runs after the settings are written, so the update sees the new values.
            PushNotificationsManager.UpdateRegistrationBundled();
        }

        private void lblToggleVibration_OnTapped(object sender, EventArgs e)
        {
            ViewModel.VibrationEnabled = !ViewModel.VibrationEnabled;
        }

        private void cbxToggleSound_OnToggled(object sender, CheckedChangedEventArgs e)
        {
            if (DatabaseFactory.CurrentDatabase().Notifications.Settings.UseSound == e.Value)
            {
                return;
            }

            DatabaseFactory.CurrentDatabase().Notifications.Settings.UseSound = e.Value;

            PushNotificationsManager.UpdateRegistrationBundled();
        }

        private void lblToggleSound_OnTapped(object sender, EventArgs e)
        {
            // A tap on the label only flips sound while the view model allows changes.
            if (ViewModel.CanChangeSound)
            {
                ViewModel.SoundEnabled = !ViewModel.SoundEnabled;
            }
        }

        private void lblNotificationLight_OnTapped(object sender, EventArgs e)
        {
            // Opens the light settings page without an animation.
            Navigation.PushAsync(new NotificationLight.NotificationLight(), false);
        }
    }
}
