/*
 * Shows the settings pickers for remark language, theme and app language, and asks whether to
 * remove a registration. The pickers store the choice in the application settings. The three
 * pickers share one static flag, so only one of their sheets is open at a time; a call made while
 * one is shown returns at once. Changing the remark language raises RemarkDisplayLanguageChanged
 * and reschedules local notifications.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using PRIRADEX.bellatia.MobileClient.Notifications;
using PRIRADEX.bellatia.MobileClient.PersistentStorage;
using PRIRADEX.bellatia.MobileClient.Properties;
using PRIRADEX.bellatia.MobileClient.Registration.Enums;
using PRIRADEX.bellatia.MobileClient.Themes;
using Xamarin.Forms;

namespace PRIRADEX.bellatia.MobileClient.Helpers
{
    public static class UserDialog
    {
        /// <summary>
        /// Set before a picker's action sheet opens and cleared when the sheet returns, or, in the
        /// remark picker, when there is nothing to choose.
        /// </summary>
        private static bool _isActionSheetDisplayed;

        public static event EventHandler RemarkDisplayLanguageChanged;

        public static async Task ChangeRemarkLanguage(Page currentPage, IEnumerable<string> languages)
        {
            if (_isActionSheetDisplayed)
                return;

            _isActionSheetDisplayed = true;

            var availableLanguages = languages.ToArray();
            // A single language leaves nothing to choose, so no sheet is shown.
            if (availableLanguages.Length == 1)
            {
                _isActionSheetDisplayed = false;
                return;
            }

            // Maps each language key except "default" to its native name, such as "fr" to
            // "français", or to the key itself when CultureInfo rejects it. The keys must be
            // distinct for ToDictionary.
            var cultures = availableLanguages.Where(language => language != "default")
                .ToDictionary(language => language, language =>
                {
                    try
                    {
                        return new CultureInfo(language).NativeName;
                    }
                    catch
                    {
                        return language;
                    }
                });
            // The "default" key gets the localized default label, which leads the menu; the other
            // names follow in alphabetical order.
            cultures.Add("default", Resources.DefaultLanguage);

            var remarkDisplayLanguage = DatabaseFactory.CurrentDatabase().ApplicationSettings.RemarkDisplayLanguage;
            var applicationLanguage = DatabaseFactory.CurrentDatabase().ApplicationSettings.ApplicationLanguage;

            var languageChoice = new List<string> { Resources.DefaultLanguage };
            languageChoice.AddRange(cultures.Values.Where(currentCulture => currentCulture != Resources.DefaultLanguage)
                .OrderBy(currentCulture => currentCulture));

            // The preselected entry is the remark display language if it is offered, otherwise the
            // application language if offered, otherwise "default". Its display text goes into the
            // sheet title.
            var preselectedCulture = availableLanguages.FirstOrDefault(x => x == remarkDisplayLanguage) ??
                      availableLanguages.FirstOrDefault(x => x == applicationLanguage) ??
                      "default";
            string preselectedCultureText;

            if (cultures.ContainsKey(preselectedCulture))
                preselectedCultureText = cultures[preselectedCulture];
            else
            {
                try
                {
                    preselectedCultureText = new CultureInfo(preselectedCulture).NativeName;
                }
                catch
                {
                    preselectedCultureText = preselectedCulture;
                }
            }

            var selectedCulture = await currentPage.DisplayActionSheet(
                Resources.Settings_RemarkLanguage + " (" + preselectedCultureText + ")",
                Resources.Cancel, null, languageChoice.ToArray());

            _isActionSheetDisplayed = false;

            // Cancel, a dismissed sheet (null), or picking the entry that is already preselected
            // ends without change.
            if (selectedCulture == Resources.Cancel || selectedCulture == preselectedCultureText ||
                selectedCulture == null)
                return;

            // Turns the chosen display text back into its language key; if two keys share a native
            // name, the first one is used.
            var languageKey = cultures.First(currentCulture => currentCulture.Value == selectedCulture).Key;

            // no change
            if (languageKey == DatabaseFactory.CurrentDatabase().ApplicationSettings.RemarkDisplayLanguage)
                return;

            // After the new key is stored, subscribers are notified and local notifications are
            // rescheduled with all stored remarks.
            DatabaseFactory.CurrentDatabase().ApplicationSettings.RemarkDisplayLanguage = languageKey;

            RaiseRemarkDisplayLanguageChanged();

            await LocalNotificationsManager.ManageScheduledNotifications(
                DatabaseFactory.CurrentDatabase().Remarks.Items.Values.ToList());
        }

        public static async Task ChangeTheme(Page currentPage, Action successfulCallback)
        {
            if (_isActionSheetDisplayed)
                return;

            _isActionSheetDisplayed = true;

            // The theme names are sorted alphabetically in the current language. The picked text
            // is matched against the three localized names to store the theme type.
            var currentTheme = ThemeManager.GetCurrent();
            var themes = new[] { Resources.Theme_DarkBlack, Resources.Theme_LightWhite, Resources.Theme_DarkBlue }
                .OrderBy(x => x).ToArray();
            var selectedTheme = await currentPage.DisplayActionSheet(
                Resources.Settings_Theme + " (" + currentTheme + ")",
                Resources.Cancel, null, themes);

            _isActionSheetDisplayed = false;

            if (selectedTheme == Resources.Cancel || selectedTheme == currentTheme)
                return;

            if (selectedTheme == Resources.Theme_LightWhite)
                DatabaseFactory.CurrentDatabase().ApplicationSettings.Theme = Themes.Models.ThemeType.LightWhite;
            else if (selectedTheme == Resources.Theme_DarkBlack)
                DatabaseFactory.CurrentDatabase().ApplicationSettings.Theme = Themes.Models.ThemeType.DarkBlack;
            else if (selectedTheme == Resources.Theme_DarkBlue)
                DatabaseFactory.CurrentDatabase().ApplicationSettings.Theme = Themes.Models.ThemeType.DarkBlue;

            // The new setting is stored before ThemeManager.Apply is called, and the callback runs
            // only after that.
            ThemeManager.Apply();

            successfulCallback?.Invoke();
        }

        public static async Task ChangeAppLanguage(Page currentPage)
        {
            if (_isActionSheetDisplayed)
                return;

            _isActionSheetDisplayed = true;

            var cultures = Helper.GetAppLanguages();

            var language = await currentPage.DisplayActionSheet(
                Resources.Settings_Language + " (" + Helper.GetAppLanguageNativeName() + ")",
                Resources.Cancel, null, cultures.Select(x => x.NativeName).ToArray());

            _isActionSheetDisplayed = false;

            // Cancel, a dismissed sheet, or the name of the current resource culture leaves the
            // language unchanged; otherwise SetNewCulture looks the native name up again.
            if (language == Resources.Cancel || language == Resources.Culture.NativeName || language == null)
                return;

            await Helper.SetNewCulture(language);
        }

        public static async Task<bool> RemoveRegistration(Page currentPage, RegistrationMethod registrationMethod)
        {
            // The alert title names the registration kind: code, Intune, or mail for any other
            // method. The result is true when the user taps Yes.
            var registrationTypeText = registrationMethod switch
            {
                RegistrationMethod.Code => Resources.Registration_CodeRegistration,
                RegistrationMethod.Intune => Resources.MicrosoftIntune,
                _ => Resources.Registration_Mail
            };

            return await currentPage.DisplayAlert(registrationTypeText, Resources.RemoveRegistration, Resources.Yes,
                Resources.No);
        }

        /// <summary>
        /// The event is static, so it is raised with a null sender.
        /// </summary>
        private static void RaiseRemarkDisplayLanguageChanged()
        {
            RemarkDisplayLanguageChanged?.Invoke(null, EventArgs.Empty);
        }
    }
}
