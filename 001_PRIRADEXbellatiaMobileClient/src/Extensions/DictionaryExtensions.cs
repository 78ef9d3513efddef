/*
 * Resolves which key of a localized-text dictionary to use; the keys are culture codes plus a
 * "default" entry. GetDisplayLanguage tries the stored remark display language, then its part
 * before the first hyphen ("de-CH" gives "de"), then the application language, and otherwise
 * returns "default".
 */
using System.Collections.Generic;
using System.Linq;
using PRIRADEX.bellatia.MobileClient.PersistentStorage;

namespace PRIRADEX.bellatia.MobileClient.Extensions
{
    public static class DictionaryExtensions
    {
        public static string GetDisplayLanguage(this Dictionary<string, string> dict)
        {
            var remarkDisplayLanguage = DatabaseFactory.CurrentDatabase().ApplicationSettings.RemarkDisplayLanguage;

            if (dict.ContainsKey(remarkDisplayLanguage))
                return remarkDisplayLanguage;

            var remarkLanguage = remarkDisplayLanguage.Split('-')[0];

            if (dict.ContainsKey(remarkLanguage))
                return remarkLanguage;

            var applicationLanguage = DatabaseFactory.CurrentDatabase().ApplicationSettings.ApplicationLanguage;

            if (dict.ContainsKey(applicationLanguage))
                return applicationLanguage;

            return "default";
        }

        /// <summary>
        /// Returns the application-language text, or the "default" entry when that key is absent or
        /// its text is blank. The dictionary must hold a "default" key, or the indexer throws
        /// KeyNotFoundException.
        /// </summary>
        public static string GetStringDependingOnApplicationLanguage(this Dictionary<string, string> dict)
        {
            var applicationLanguage = DatabaseFactory.CurrentDatabase().ApplicationSettings.ApplicationLanguage;

            if (dict.GetAvailableDisplayLanguages().All(x => x != applicationLanguage))
                return dict["default"];

            var localizedText = dict[applicationLanguage];

            return string.IsNullOrWhiteSpace(localizedText) ? dict["default"] : localizedText;
        }

        public static IEnumerable<string> GetAvailableDisplayLanguages(this Dictionary<string, string> dict)
        {
            return dict.Keys;
        }
    }
}
