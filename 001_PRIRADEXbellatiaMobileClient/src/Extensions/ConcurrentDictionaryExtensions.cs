/*
 * Picks the culture to show for a set of localized entries. It uses each value's Culture as a key
 * and applies the shared display-language fallback to those keys.
 */
using System.Collections.Concurrent;
using System.Linq;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Models;

namespace PRIRADEX.bellatia.MobileClient.Extensions
{
    public static class ConcurrentDictionaryExtensions
    {
        public static string GetRemarkDisplayLanguage<TKey, TValue>(this ConcurrentDictionary<TKey, TValue> dict)
            where TValue : Localization
        {
            var localizedStrings = dict.ToDictionary(item => item.Value.Culture, item => string.Empty);

            return localizedStrings.GetDisplayLanguage();
        }
    }
}
