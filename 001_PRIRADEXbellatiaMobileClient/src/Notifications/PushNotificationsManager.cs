/*
 * Builds the data the app uses for push registration and hands the registration to
 * Notification.Instance: the channel list from stored remark groups, and per-platform JSON
 * templates shaped by the stored notification settings and the user's language. Register,
 * UpdateRegistration and UpdateCategorySubscriptions do nothing while ApplicationState reports the
 * app as offline. Each Bundled method holds its own flag, waits one second and then queues its
 * update on the main thread, so a burst of calls in that window collapses into one.
 */
using PRIRADEX.bellatia.MobileClient.DependencyServices;
using PRIRADEX.bellatia.MobileClient.Helpers;
using PRIRADEX.bellatia.MobileClient.Models;
using PRIRADEX.bellatia.MobileClient.PersistentStorage;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Models;
using PRIRADEX.bellatia.MobileClient.Properties;
using PRIRADEX.bellatia.MobileClient.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace PRIRADEX.bellatia.MobileClient.Notifications
{
    public static class PushNotificationsManager
    {
        public static string[] GetChannels()
        {
            // One channel per stored remark group, its RegistrationId as a string; with no groups
            // the array is empty.
            var channels = DatabaseFactory.CurrentDatabase().RemarkGroups.Items.Select(item => item.Value.RegistrationId.ToString()).ToArray();
            return channels;
        }

        public static async Task Register(bool forceRegistration)
        {
            if (!ApplicationState.Instance.IsOffline)
            {
                var channels = GetChannels();
                await Notification.Instance.RegisterForPush(channels, forceRegistration);
            }
        }

        public static string GetTemplateIsoCode()
        {
            var appLanguagesInOrder = Helper.GetAppLanguages();
            var currentCultureIsoCode = Resources.Culture.TwoLetterISOLanguageName;
            // The current resource culture is used only if it is among the app's languages: a
            // German culture with German supported gives "de", while an unsupported culture gives
            // "en".
            var useCurrentCulture = appLanguagesInOrder.Any(x => x.TwoLetterISOLanguageName == currentCultureIsoCode);
            var useDefaultCulture = !useCurrentCulture;

            if (useDefaultCulture)
            {
                return "en";
            }

            return currentCultureIsoCode.ToLower();
        }

        public static string GetIosTemplate()
        {
            // The sound entry depends on two settings: with UseVibration and UseSound both on it
            // is "default", with UseVibration on and UseSound off it points at the silence file,
            // and with UseVibration off a property with an empty name takes its place.
            var emptyProperty = new JProperty("", "");
            var soundIsCustom = new JProperty("sound", "default");
            var soundIsDefault = new JProperty("sound", "/Sounds/silence.caf");

            var useCustomSoundResource = DatabaseFactory.CurrentDatabase().Notifications.Settings.UseSound;
            // The alert is a placeholder such as $(message_en) that names a per-language message
            // property; the badge is the constant 1.
            var json =
                new JObject(new JProperty("aps",
                        new JObject(
                            new JProperty("alert", $"$(message_{GetTemplateIsoCode()})"),
                            DatabaseFactory.CurrentDatabase().Notifications.Settings.UseVibration ? useCustomSoundResource ? soundIsCustom : soundIsDefault : emptyProperty,
                            new JProperty("badge", 1)
                        )
                    )
                );

            var template = json.ToString(Formatting.None);
            return template;
        }

        public static string GetAndroidTemplate()
        {
            // The settings go into the data payload as values; LightColor loses its "#", so
            // "#00FF00" becomes "00FF00", and a null colour gives an empty string.
            var json =
                new JObject(new JProperty("data",
                        new JObject(
                            new JProperty("message", $"$(message_{GetTemplateIsoCode()})"),
                            new JProperty("title", Constants.NotificationTitle),
                            new JProperty("vibrate", DatabaseFactory.CurrentDatabase().Notifications.Settings.UseVibration),
                            new JProperty("sound", DatabaseFactory.CurrentDatabase().Notifications.Settings.UseSound),
                            new JProperty("lightEnabled", DatabaseFactory.CurrentDatabase().Notifications.Settings.UseLight),
                            new JProperty("lightValue", DatabaseFactory.CurrentDatabase().Notifications.Settings.LightColor?.Replace("#", "") ?? "")
                        )
                    )
                );

            var template = json.ToString(Formatting.None);
            return template;
        }

        public static async Task UpdateRegistration()
        {
            if (!ApplicationState.Instance.IsOffline)
            {
                await Notification.Instance.UpdatePushRegistration();
            }
        }

        /// <summary>
        /// Shared by every call of UpdateRegistrationBundled; while it is set, further calls are
        /// dropped.
        /// </summary>
        private static bool _isRegistrationUpdatePending;

        public static void UpdateRegistrationBundled()
        {
            if (_isRegistrationUpdatePending)
            {
                return;
            }

            _isRegistrationUpdatePending = true;

            Task.Run(async () =>
            {
                await Task.Delay(1000);
                Device.BeginInvokeOnMainThread(async () => await UpdateRegistration());
                // Cleared as soon as the update is queued on the main thread, not when it
                // finishes, so a call made while the queued update runs starts a new delay.
                _isRegistrationUpdatePending = false;
            });
        }

        /// <summary>
        /// One flag for all registration ids: a call for a different id while one is pending is
        /// dropped, not queued.
        /// </summary>
        private static bool _isCategorySubscriptionsUpdatePending;

        public static async Task UpdateCategorySubscriptions(Guid registrationId)
        {
            if (ApplicationState.Instance.IsOffline)
            {
                return;
            }

            var responseSucceeded = await MobileService.RegisterCategorySubscriptions(registrationId);

            if (!responseSucceeded)
            {
                return;
            }

            // The tag registration is recorded as handled by PriradexBellatiaMobileService only
            // after the service accepts the subscriptions.
            UpdateTagRegistrationService(PushNotificationTagRegistrationService.PriradexBellatiaMobileService);
        }

        public static void UpdateTagRegistrationService(PushNotificationTagRegistrationService tagRegistrationService)
        {
            // Writes the setting only when it differs, so an unchanged value is not assigned
            // again.
            if (DatabaseFactory.CurrentDatabase().Notifications.Settings.PushNotificationTagRegistrationService != tagRegistrationService)
            {
                DatabaseFactory.CurrentDatabase().Notifications.Settings.PushNotificationTagRegistrationService = tagRegistrationService;
            }
        }

        public static void UpdateCategorySubscriptionsBundled(Guid registrationId)
        {
            if (_isCategorySubscriptionsUpdatePending)
            {
                return;
            }

            _isCategorySubscriptionsUpdatePending = true;

            Task.Run(async () =>
            {
                await Task.Delay(1000);
                Device.BeginInvokeOnMainThread(async () => await UpdateCategorySubscriptions(registrationId));
                _isCategorySubscriptionsUpdatePending = false;
            });
        }
    }
}
