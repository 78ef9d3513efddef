/*
 * Supplies values for XML transformation settings: a fixed default line-break indicator, and a
 * count-service URL trimmed just after the API search term.
 */
using System;

namespace PRIRADEX.bellatia.MobileClient.Remarks.Transformation
{
    public class XmlTransformationHelper
    {
        public string UpdateLineBreakIndicatorDefaultValue()
        {
            return Constants.DefaultLineBreakIndicator;
        }

        /// <summary>
        /// Removes the Count Service API method from the base count service binding setting
        /// </summary>
        public string UpdateCountServiceUrl(string countServiceBaseUrl)
        {
            // The search ignores case, and the URL is cut right after the first match, so anything
            // following the term is dropped.
            int apiMathodSearchTerm = countServiceBaseUrl.IndexOf(Constants.CountServiceApiSearchTerm, StringComparison.InvariantCultureIgnoreCase);
            int cutLength = apiMathodSearchTerm + Constants.CountServiceApiSearchTerm.Length;

            // A result of -1 (term absent) or 0 (term at the very start) returns the URL
            // unchanged.
            if (apiMathodSearchTerm > 0 && cutLength <= countServiceBaseUrl.Length)
            {
                return countServiceBaseUrl.Substring(0, cutLength);
            }

            return countServiceBaseUrl;
        }
    }
}
