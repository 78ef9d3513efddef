/*
 * Supplies localised strings through an indexer that looks up resource keys in a culture
 * replaceable at runtime. ChangeLanguage swaps that culture and raises a change notification for
 * the whole object so bound texts refresh. The object also keeps the last service synchronisation
 * time, shown as "n/a" until it is set and otherwise as local time formatted in the stored
 * application language. A single shared object is exposed through Instance.
 */
using PRIRADEX.bellatia.MobileClient.Attributes;
using PRIRADEX.bellatia.MobileClient.Extensions;
using PRIRADEX.bellatia.MobileClient.Helpers;
using PRIRADEX.bellatia.MobileClient.Models;
using PRIRADEX.bellatia.MobileClient.PersistentStorage;
using PRIRADEX.bellatia.MobileClient.Properties;
using System;
using System.Globalization;

namespace PRIRADEX.bellatia.MobileClient
{
    public class Translator : NotifyProperty
    {
        #region Instance variables

        /// <summary>
        /// The culture is copied from Resources.Culture when the object is constructed. Instance is
        /// created when the type is first used, so later changes to Resources.Culture do not reach
        /// it until ChangeLanguage is called.
        /// </summary>
        private CultureInfo _cultureInfo;
        private DateTime _lastServiceSynchronizationTimePoint = DateTime.MinValue;

        #endregion

        #region Properties

        public string this[string text] => GetResourceString(text);
        public string SelectedLanguage => Helper.GetAppLanguageNativeName();
        public DateTime LastServiceSynchronizationTimePoint 
        {
            get => _lastServiceSynchronizationTimePoint;
            set =>
                NotifyIf(_lastServiceSynchronizationTimePoint != value, () => _lastServiceSynchronizationTimePoint = value);
        }

        /// <summary>
        /// The attribute links this formatted string to LastServiceSynchronizationTimePoint.
        /// </summary>
        [DependsOnProperty(nameof(LastServiceSynchronizationTimePoint))]
        public string LastServiceSynchronizationString
        {
            get
            {
                // DateTime.MinValue is the field's initial value and serves as the "never
                // synchronised" marker.
                if (LastServiceSynchronizationTimePoint == DateTime.MinValue)
                    return "n/a";

                var appLanguage = DatabaseFactory.CurrentDatabase().ApplicationSettings.ApplicationLanguage;
                // The stored time is converted to local time before being formatted with the
                // stored application language.
                return LastServiceSynchronizationTimePoint.ToLocalTime().ToLiteralDateTimeString(appLanguage);
            }
        }

        #endregion

        #region Static API

        public static Translator Instance { get; } = new Translator();

        #endregion

        #region Instance API

        public Translator() 
        {
            if (_cultureInfo == null)
                _cultureInfo = Resources.Culture;
        }

        /// <summary>
        /// This changes only the lookup culture used here, not Resources.Culture.
        /// </summary>
        public void ChangeLanguage(CultureInfo culture)
        {
            _cultureInfo = culture;

            Invalidate();
        }

        #endregion

        #region Methods

        private void Invalidate() => NotifyPropertyChanged(this);
        /// <summary>
        /// For "Foo__FilteredPostfix", "Foo" and "__FilteredPostfix" are looked up separately and
        /// their texts concatenated. Replace removes every occurrence of the marker, not just the
        /// trailing one. A null key throws at EndsWith.
        /// </summary>
        private string GetResourceString(string key)
        {
            //-----------------------------------------------------------
            // Make sure key values that have a "filter postfix" are properly
            // resolved.  They are added to make sure string interpolation 
            // for strings is possible.
            //-----------------------------------------------------------
            var cleanedKey = key;
            var postFixString = string.Empty;

            if (key.EndsWith("__FilteredPostfix"))
            {
                cleanedKey = cleanedKey.Replace("__FilteredPostfix", string.Empty);
                postFixString = "__FilteredPostfix";
            }

            var content = Resources.ResourceManager.GetString(cleanedKey, _cultureInfo);
            var postFix = string.IsNullOrWhiteSpace(postFixString) ? string.Empty : Resources.ResourceManager.GetString(postFixString, _cultureInfo);
            var value = content + postFix;

            // If the combined text is null, empty or whitespace, the original key, marker
            // included, is returned, so a missing translation shows the key itself.
            return string.IsNullOrWhiteSpace(value) 
                ? key
                : value;
        }

        #endregion
    }
}
