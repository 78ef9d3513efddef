/*
 * Holds one set of configuration values as plain properties, with no behaviour beyond storing
 * them. The only constructor takes all 23 values in order and copies each into the property of the
 * same name, with no validation, parsing or defaults. Because a constructor with parameters is
 * declared, there is no parameterless one, so an instance needs every argument. All setters are
 * public, so any holder of an instance can change values after construction.
 */
namespace PRIRADEX.bellatia.MobileClient.DependencyServices.Models
{
    public class ManagedConfiguration
    {
        public string DefaultAppLanguage { get; set; }
        public string RemarkDisplayLanguage { get; set; }
        /// <summary>
        /// Kept as a raw int; no range or mapping is applied here, so any integer is accepted.
        /// </summary>
        public int DefaultTheme { get; set; }
        public bool SendErrorLogs { get; set; }
        public bool AllowChangingSendingErrorLogs { get; set; }
        public bool AllowEmailRegistration { get; set; }
        public bool AllowCodeRegistration { get; set; }
        /// <summary>
        /// Stored as text exactly as given; nothing here converts it to an id type or checks its
        /// format.
        /// </summary>
        public string RemarkGroupIdString { get; set; }
        public string EmailAddress { get; set; }
        public string Region { get; set; }
        public string Code { get; set; }
        public bool AllowLogout { get; set; }
        public string SupportEmailAddress { get; set; }
        public string IntuneApplicationId { get; set; }
        public string IntuneRedirectUri { get; set; }
        public string ActiveDirectoryEmailAttributeKey { get; set; }
        public string ActiveDirectoryRemarkGroupAttributeKey { get; set; }
        /// <summary>
        /// Plain int with no bounds check; negative or zero values are stored unchanged.
        /// </summary>
        public int HistoryOffset { get; set; }
        /// <summary>
        /// These string settings are kept unparsed, so any format or structure they carry is
        /// interpreted elsewhere.
        /// </summary>
        public string Categories { get; set; }
        public string UpdateSource { get; set; }
        public string CodeRegistrations { get; set; }
        public string EmailRegistrations { get; set; }
        public string IntuneRegistrations { get; set; }


        /// <summary>
        /// Arguments are positional, and many neighbouring parameters share a type (string or
        /// bool), so swapping two of them still compiles and silently stores values in the wrong
        /// properties. Null strings are stored as null.
        /// </summary>
        public ManagedConfiguration(string defaultAppLanguage, string remarkDisplayLanguage, int defaultTheme, bool sendErrorLogs, bool allowChangingSendingErrorLogs, bool allowEmailRegistration, bool allowCodeRegistration, string remarkGroupIdString, string emailAddress, string region, string code, bool allowLogout, string supportEmailAddress, string intuneApplicationId, string intuneRedirectUri, string activeDirectoryEmailAttributeKey, string activeDirectoryRemarkGroupAttributeKey, int historyOffset, string categories, string updateSource, string codeRegistrations, string emailRegistrations, string intuneRegistrations)
        {
            DefaultAppLanguage = defaultAppLanguage;
            RemarkDisplayLanguage = remarkDisplayLanguage;
            DefaultTheme = defaultTheme;
            SendErrorLogs = sendErrorLogs;
            AllowChangingSendingErrorLogs = allowChangingSendingErrorLogs;
            AllowEmailRegistration = allowEmailRegistration;
            AllowCodeRegistration = allowCodeRegistration;
            RemarkGroupIdString = remarkGroupIdString;
            EmailAddress = emailAddress;
            Region = region;
            Code = code;
            AllowLogout = allowLogout;
            SupportEmailAddress = supportEmailAddress;
            IntuneApplicationId = intuneApplicationId;
            IntuneRedirectUri = intuneRedirectUri;
            ActiveDirectoryEmailAttributeKey = activeDirectoryEmailAttributeKey;
            ActiveDirectoryRemarkGroupAttributeKey = activeDirectoryRemarkGroupAttributeKey;
            HistoryOffset = historyOffset;
            Categories = categories;
            UpdateSource = updateSource;
            CodeRegistrations = codeRegistrations;
            EmailRegistrations = emailRegistrations;
            IntuneRegistrations = intuneRegistrations;
        }
    }
}
