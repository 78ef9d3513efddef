/*
 * Builds a filter entry with the given id whose only localization, under "default", is the text
 * wrapped in square brackets, so "All" becomes "[All]".
 */
using PRIRADEX.bellatia.MobileClient.Categories.Models;

namespace PRIRADEX.bellatia.MobileClient.RemarksFilter.Manager
{
    public static class FilterManager
    {
        public static CategorizationLocalization CreateSystemCategorizationFilter(string text, string id)
        {
            return new CategorizationLocalization
            {
                Id = id,
                Localizations = new System.Collections.Generic.Dictionary<string, string> { { "default", "[" + text + "]" } }
            };
        }
    }
}
