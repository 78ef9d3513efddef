/*
 * Gathers the key strings for managed configuration settings as compile-time constants, so they
 * can also be used in switch labels and attribute arguments. Being const, each value is copied
 * into the calling assemblies when they compile, so changing one needs those callers rebuilt. The
 * last three keys carry the names of the three registration kinds.
 */
namespace PRIRADEX.bellatia.MobileClient.Models.ManagedConfiguration
{
    public class SettingNames
    {
        public const string DefaultAppLanguage = "defaultAppLanguage";
        public const string RemarkDisplayLanguage = "remarkDisplayLanguage";
        public const string DefaultTheme = "defaultTheme";
        public const string SendErrorLogs = "sendErrorLogs";
        public const string AllowChangingSendingErrorLogs = "allowChangingSendingErrorLogs";
        public const string AllowEmailRegistration = "allowEmailRegistration";
        public const string AllowCodeRegistration = "allowCodeRegistration";
        /// <summary>
        /// The literal uses a lowercase g ("remarkgroupId"), unlike the constant's name. Keep the
        /// literal unchanged when renaming the constant.
        /// </summary>
        public const string RemarkGroupId = "remarkgroupId";
        public const string EmailAddress = "emailAddress";
        public const string Region = "region";
        public const string Code = "code";
        public const string AllowLogout = "allowLogout";
        public const string SupportEmailAddress = "supportEmailAddress";
        /// <summary>
        /// The two Intune constants map to keys with an "mdm" prefix, not an "intune" one.
        /// </summary>
        public const string IntuneApplicationID = "mdmApplicationId";
        public const string IntuneRedirectUri = "mdmRedirectUri";
        public const string AzureActiveDirectoryEmailFieldName = "adEmail";
        public const string AzureActiveDirectoryRemarkGroupFieldName = "adRemarkgroup";
        public const string HistoryOffset = "historyOffset";
        public const string Categories = "categories";
        public const string UpdateSource = "updateSource";
        public const string CodeRegistrations = "codeRegistrations";
        public const string EmailRegistrations = "emailRegistrations";
        public const string IntuneRegistrations = "intuneRegistrations";
    }
}
