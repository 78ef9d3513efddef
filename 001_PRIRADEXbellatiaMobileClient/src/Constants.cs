/*
 * Holds application-wide settings: the embedded-resource and SVG prefixes, the default language,
 * notification hub values, the web service base URL, the compatible data version range, link
 * templates, Android notification channel names and formatting strings. Most are get-only
 * properties set once at type initialisation. The channel, title, line-break and count-service
 * search-term entries are public static fields, so any code can reassign them.
 */
using System;

namespace PRIRADEX.bellatia.MobileClient
{
    public static class Constants
    {
        #region Properties

        /// <summary>
        /// Built from nameof, so the prefix is "PRIRADEX.bellatia.MobileClient.Images." and follows the
        /// namespace if those identifiers are renamed.
        /// </summary>
        public static string EmbeddedResourceBasePath { get; } = $"{nameof(PRIRADEX)}.{nameof(bellatia)}.{nameof(MobileClient)}.Images.";
        public static string LanguageDefaultIsoCode { get; } = "en";
        public static string ListenConnectionString { get; } = "Endpoint=sb://notifications-prod.vendor.example/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=<shared-access-key>";
        public static string NotificationHubName { get; } = "PRIRADEX.bellatia.MobileClient-Prod";
        /// <summary>
        /// The environment variable BELLATIA_WEBSERVICE_URL points it elsewhere (a web service on this machine).
        /// </summary>
        public static string WebserviceBaseUrl { get; } = Environment.GetEnvironmentVariable("BELLATIA_WEBSERVICE_URL") ?? "https://mobileservice.vendor.example/api/v2/";
        public static string MaxCompatibleDataVersion { get; } = "1.6.0.6";
        public static string MinCompatibleDataVersion { get; } = "1.0.0.0";
        public static uint AnimationSpeed { get; } = 250;
        
        /// <summary>
        /// This is a composite format string with two placeholders, filled positionally, for
        /// example through string.Format(Documentation, a, b).
        /// </summary>
        public static string Documentation { get; } = "https://docs.vendor.example/display/_PK/AWSMC{0}/documentation?lang={1}";
        public static string Website { get; } = "https://www.vendor.example/";
        public static string PrivacyPolicy { get; } = "https://privacy.vendor.example/mobileClient/";
        /// <summary>
        /// As a const, its value is copied into the code of every caller at compile time.
        /// </summary>
        public const string LanguageDefault = "default";
        #endregion

        #region Static API

        public static string SvgEmbeddedResourcePrefix { get; } = @"resource://";

        //-------------------------------------------------------
        // The name of the notification channel to use
        //-------------------------------------------------------
        public static string AndroidNotificationChannelId = "priradex.bellatia.mobileclient.notificationchannel.default";
        /// <summary>
        /// This is a mutable field, not a property, so its value can be changed at runtime.
        /// </summary>
        public static string AndroidNotificationChannelName = "PRIRADEX-bellatia";
        public static string NotificationTitle = "PRIRADEX-bellatia";
        public static string HtmlLineBreak = @"<br />";

        /// <summary>
        /// The C# escape produces two characters, a backslash followed by n, not a newline
        /// character.
        /// </summary>
        public static string DefaultLineBreakIndicator { get; } = "\\n";
        /// <summary>
        /// The format has no year. With 24-hour hours, 3 March 14:05:09 formats as "0303140509".
        /// </summary>
        public static string RemarksFileLastUpdateFormat { get; } = "MMddHHmmss";
        
        //-------------------------------------------------------
        // Count Service Api
        //-------------------------------------------------------
        public const int HistoryExpirationOffset = 14;
        public static string CountServiceApiSearchTerm = "/api";
        #endregion
    }
}
