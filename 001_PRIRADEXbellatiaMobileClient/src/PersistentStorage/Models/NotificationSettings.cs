/*
 * Keeps notification preferences and push registration identifiers and writes them to the current
 * database whenever one of them changes. Setters go through NotifyIf, and the constructor's
 * PropertyChanged handler calls SaveToDatabase(false), which maps every field into a
 * NotificationSettingsDatabaseModel. A first instance can come from CreateWithDefaultValuesAsync,
 * but nothing in that factory writes to the database, so inserting it with SaveToDatabase(true) is
 * up to the caller. Unlike the other models, this class has no remove method and does not
 * implement IDatabaseObject.
 */
using System.Threading.Tasks;
using PRIRADEX.bellatia.MobileClient.Extensions;
using PRIRADEX.bellatia.MobileClient.Models;
using PRIRADEX.bellatia.MobileClient.Notifications;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Interfaces;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.Models
{
    public class NotificationSettings : NotifyProperty
    {
        /// <summary>
        /// Readonly and set only by the constructor, so every save of an instance targets the same
        /// Id; the default factory passes 0.
        /// </summary>
        private readonly int _id;

        private bool _useVibration;
        public bool UseVibration
        {
            get => _useVibration;
            set => NotifyIf(_useVibration != value, () => _useVibration = value);
        }

        private bool _useSound;
        public bool UseSound
        {
            get => _useSound;
            set => NotifyIf(_useSound != value, () => _useSound = value);
        }

        private bool _useLight;
        public bool UseLight
        {
            get => _useLight;
            set => NotifyIf(_useLight != value, () => _useLight = value);
        }

        private string _lightColor;
        public string LightColor
        {
            get => _lightColor;
            set => NotifyIf(_lightColor != value, () => _lightColor = value);
        }

        /// <summary>
        /// The database model receives this as its integer value, so the numeric values of the enum
        /// members are what get stored.
        /// </summary>
        private PushNotificationTagRegistrationService _pushNotificationTagRegistrationService;
        public PushNotificationTagRegistrationService PushNotificationTagRegistrationService
        {
            get => _pushNotificationTagRegistrationService;
            set => NotifyIf(_pushNotificationTagRegistrationService != value, () => _pushNotificationTagRegistrationService = value);
        }

        private string _nativePushNotificationServiceRegistrationId;
        public string NativePushNotificationServiceRegistrationId
        {
            get => _nativePushNotificationServiceRegistrationId;
            set => NotifyIf(_nativePushNotificationServiceRegistrationId != value, () => _nativePushNotificationServiceRegistrationId = value);
        }

        private string _registeredNativePushNotificationServiceRegistrationId;
        public string RegisteredNativePushNotificationServiceRegistrationId
        {
            get => _registeredNativePushNotificationServiceRegistrationId;
            set => NotifyIf(_registeredNativePushNotificationServiceRegistrationId != value, () => _registeredNativePushNotificationServiceRegistrationId = value);
        }

        public NotificationSettings(
            int id, 
            bool useVibration,
            bool useSound,
            bool useLight,
            string lightColor,
            PushNotificationTagRegistrationService pushNotificationTagRegistrationService,
            string nativePushNotificationServiceRegistrationId,
            string registeredNativePushNotificationServiceRegistrationId)
        {
            // Fields are set directly instead of through the properties, so construction does not
            // pass through NotifyIf.
            _id = id;
            _useVibration = useVibration;
            _useSound = useSound;
            _useLight = useLight;
            _lightColor = lightColor;
            _pushNotificationTagRegistrationService = pushNotificationTagRegistrationService;
            _nativePushNotificationServiceRegistrationId = nativePushNotificationServiceRegistrationId;
            _registeredNativePushNotificationServiceRegistrationId = registeredNativePushNotificationServiceRegistrationId;

            // The handler returns to the setter at its first await, so changing a setting does not
            // wait for the save; each change sends the whole record with isNew false.
            PropertyChanged += async (sender, args) =>
            {
                await SaveToDatabase(false);
            };
        }

        /// <summary>
        /// Despite the name, this returns synchronously: a new unsaved instance with Id 0,
        /// vibration, sound and light all off, light color "#ffffffff",
        /// PushNotificationTagRegistrationService.None and both registration ids empty. Later
        /// property changes save with isNew false against Id 0.
        /// </summary>
        public static NotificationSettings CreateWithDefaultValuesAsync()
        {
            return new NotificationSettings(0, false, false, false, "#ffffffff", PushNotificationTagRegistrationService.None, string.Empty, string.Empty);
        }

        /// <summary>
        /// The model is built inline on each call, so it reflects the fields as they are now; isNew
        /// goes straight to SaveAsync.
        /// </summary>
        public async Task SaveToDatabase(bool isNew)
        {
            var notificationSettingsDatabaseModel = new NotificationSettingsDatabaseModel
            {
                Id = _id,
                UseVibration = _useVibration,
                UseSound = _useSound,
                UseLight = _useLight,
                LightColor = _lightColor,
                PushNotificationTagRegistrationService = (int)_pushNotificationTagRegistrationService,
                NativePushNotificationServiceRegistrationId = _nativePushNotificationServiceRegistrationId,
                RegisteredNativePushNotificationServiceRegistrationId = _registeredNativePushNotificationServiceRegistrationId
            };

            await DatabaseFactory.CurrentDatabase().SaveAsync(notificationSettingsDatabaseModel, isNew);
        }
    }
}
