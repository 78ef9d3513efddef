/*
 * Holds a notification-light colour as four integer channels plus an on/off flag, with each setter
 * passing NotifyIf a changed-value test. Reading HexValue builds an "#AARRGGBB" string, stores it
 * as the current database's light colour and calls the bundled push-registration update, so every
 * read has side effects.
 */
using PRIRADEX.bellatia.MobileClient.Attributes;
using PRIRADEX.bellatia.MobileClient.Models;
using PRIRADEX.bellatia.MobileClient.Notifications;
using PRIRADEX.bellatia.MobileClient.PersistentStorage;

namespace PRIRADEX.bellatia.MobileClient.Settings.Notifications.NotificationLight
{
    public class ViewModel : NotifyProperty
    {
        private bool _isEnabled;
        private int _red;
        private int _green;
        private int _blue;
        private int _alpha;

        public bool IsEnabled
        {
            get => _isEnabled; set => NotifyIf(value != _isEnabled, () => _isEnabled = value);
        }

        public int Red
        {
            get => _red; set => NotifyIf(value != _red, () => _red = value);
        }

        public int Green
        {
            get => _green; set => NotifyIf(value != _green, () => _green = value);
        }

        public int Blue
        {
            get => _blue; set => NotifyIf(value != _blue, () => _blue = value);
        }

        public int Alpha
        {
            get => _alpha; set => NotifyIf(value != _alpha, () => _alpha = value);
        }

        [DependsOnProperty(nameof(Red))]
        [DependsOnProperty(nameof(Green))]
        [DependsOnProperty(nameof(Blue))]
        [DependsOnProperty(nameof(Alpha))]
        public string HexValue
        {
            get
            {
                // Each channel becomes at least two uppercase hex digits, so Alpha=255, Red=0,
                // Green=128, Blue=16 gives "#FF008010"; only values 0–255 keep the string at nine
                // characters.
                var result = $"#{Alpha:X2}{Red:X2}{Green:X2}{Blue:X2}";
                DatabaseFactory.CurrentDatabase().Notifications.Settings.LightColor = result;
                // Runs after the colour is stored.
                PushNotificationsManager.UpdateRegistrationBundled();
                return result;
            }
        }
    }
}
