/*
 * Collects app-wide helpers for the app language, update prompts, Base64 decoding, culture checks,
 * nullable date comparison and registration labels. The app languages are Spanish, French, German,
 * English and Italian, and CheckCulture lets only these through, falling back to English.
 * SetNewCulture keeps the resource culture, the stored setting, the translator and, after a
 * completed registration, the push registration in step.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using PRIRADEX.bellatia.MobileClient.DependencyServices;
using PRIRADEX.bellatia.MobileClient.ErrorLogging;
using PRIRADEX.bellatia.MobileClient.Essentials;
using PRIRADEX.bellatia.MobileClient.Extensions;
using PRIRADEX.bellatia.MobileClient.Factories;
using PRIRADEX.bellatia.MobileClient.Notifications;
using PRIRADEX.bellatia.MobileClient.PersistentStorage;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Models;
using PRIRADEX.bellatia.MobileClient.Properties;
using PRIRADEX.bellatia.MobileClient.Registration;
using PRIRADEX.bellatia.MobileClient.Registration.Enums;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace PRIRADEX.bellatia.MobileClient.Helpers
{
    public static class Helper
    {
        #region language related

        /// <summary>
        /// Uses only the two-letter language of the resource culture, so a culture such as de-CH
        /// yields the native name of plain German.
        /// </summary>
        public static string GetAppLanguageNativeName()
        {
            var culture = new CultureInfo(Resources.Culture.TwoLetterISOLanguageName);

            return culture.NativeName;
        }

        /// <summary>
        /// Takes a native name as shown in the language picker; a name that matches none of the app
        /// languages leaves everything unchanged. The resource culture, the stored setting and the
        /// translator change first, and the push registration is updated last, only when a
        /// registration has been completed.
        /// </summary>
        public static async Task SetNewCulture(string cultureNativeName)
        {
            var cultureTwoLetterIsoLanguage = GetAppLanguages().FirstOrDefault(x => x.NativeName == cultureNativeName)
                ?.TwoLetterISOLanguageName;

            if (cultureTwoLetterIsoLanguage == null)
                return;

            // change resource file: this should change the language of the application
            Resources.Culture = new CultureInfo(cultureTwoLetterIsoLanguage);

            // save chosen language
            DatabaseFactory.CurrentDatabase().ApplicationSettings.ApplicationLanguage = cultureTwoLetterIsoLanguage;

            // change translation manager
            Translator.Instance.ChangeLanguage(new CultureInfo(cultureTwoLetterIsoLanguage));

            // update culture also online
            if (RegistrationManager.HasAnyCompletedRegistration())
                await PushNotificationsManager.UpdateRegistration();
        }

        #endregion

        public static void ShowUpdateInfo()
        {
            // The Shell is taken before the work is sent to the main thread; with no Shell, the
            // prompt is skipped.
            var mainPage = ApplicationFactory.CurrentShell();

            if (mainPage == null)
                return;

            // this is sometimes called after sleep, when no forms shell has yet been created (android and ios)
            // therefore we do not have an action possibility
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (!await mainPage.DisplayAlert(Resources.Info_UpdateTitle,
                       string.Format(Resources.Info_NeedsUpdate, Environment.NewLine), Resources.CheckNow, Resources.Cancel))
                    return;

                // When the settings hold a custom update source that is not blank, it is opened
                // instead of the store entry; cancelling does nothing.
                if (!string.IsNullOrWhiteSpace(DatabaseFactory.CurrentDatabase().ApplicationSettings.CustomUpdateSource))
                    await EssentialsFactory.CurrentEssentials().TryOpenUriAsync(DatabaseFactory.CurrentDatabase().ApplicationSettings
                        .CustomUpdateSource);
                else
                    await ApplicationInfo.Instance.OpenStoreEntry();
            });
        }

        /// <summary>
        /// Decodes Base64 text. Invalid input is logged under the given id and null is returned, so
        /// callers must check for null.
        /// </summary>
        public static byte[] GetBytesFromBase64(this string input, string priradexId)
        {
            try
            {
                return Convert.FromBase64String(input);
            }
            catch (Exception ex)
            {
                CloudLogger.LogException(ex, priradexId);

                return null;
            }
        }

        /// <summary>
        /// Builds a culture from the given name. A name that CultureInfo rejects is logged and
        /// English is returned; a valid culture goes through the allow list below.
        /// </summary>
        public static CultureInfo CheckCulture(this string cultureTwoLetterIsoLanguageName)
        {
            try
            {
                var culture = new CultureInfo(cultureTwoLetterIsoLanguageName);

                return CheckCulture(culture);
            }
            catch (Exception ex)
            {
                CloudLogger.LogException(ex, "FFBD");
                return GetEnglishCulture();
            }
        }

        /// <summary>
        /// Keeps a culture only when its two-letter language is one of the five app languages, so
        /// de-AT comes back unchanged while pt becomes English.
        /// </summary>
        public static CultureInfo CheckCulture(this CultureInfo culture)
        {
            var cultureTwoLetterIsoName = culture.TwoLetterISOLanguageName;
            if (cultureTwoLetterIsoName == "es" || cultureTwoLetterIsoName == "it" || cultureTwoLetterIsoName == "fr" ||
                cultureTwoLetterIsoName == "de" || cultureTwoLetterIsoName == "en")
                return culture;

            return GetEnglishCulture();
        }

        /// <summary>
        /// Creates the five app cultures anew on each call, sorted by native name, which is also
        /// the order of the language picker.
        /// </summary>
        public static IOrderedEnumerable<CultureInfo> GetAppLanguages()
        {
            var cultures = new List<string> { "es", "fr", "de", "en", "it" }.Select(x => new CultureInfo(x)).OrderBy(x => x.NativeName);

            return cultures;
        }

        /// <summary>
        /// Nullable.Compare treats two nulls as equal and null as less than any value, so a null
        /// and a value count as different.
        /// </summary>
        public static bool AreNullableDateTimeNotEqual(DateTime? first, DateTime? second)
        {
            return Nullable.Compare(first, second) != 0;
        }

        public static bool AreNullableDateTimeEqual(this DateTime? first, DateTime? second)
        {
            return Nullable.Compare(first, second) == 0;
        }

        public static string GetRegistrationIdentifier(RegistrationMethod registrationMethod, string identifier,
            string description,
            string licencee)
        {
            if (registrationMethod == RegistrationMethod.Code)
            {
                var hasDescription = !string.IsNullOrWhiteSpace(description);
                var hasLicencee = !string.IsNullOrWhiteSpace(licencee);
                if (hasDescription && hasLicencee)
                    return description + " (" + licencee + ")";

                if (hasDescription)
                    return description;

                if (hasLicencee)
                    return identifier.Obfuscate(3, 3) + " (" + licencee + ")";

                return identifier.Obfuscate(3, 3);
            }

            var domain = identifier.Split('@').Last();

            if (!string.IsNullOrWhiteSpace(description))
                return description + " (" + domain + ")";

            return domain;
        }

        private static CultureInfo GetEnglishCulture()
        {
            return new CultureInfo("en");
        }
    }
}
