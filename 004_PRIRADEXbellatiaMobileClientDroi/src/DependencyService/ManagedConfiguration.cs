/*
 * Reads the app restrictions as a bundle, turns each known key into one constructor argument of
 * the shared-code ManagedConfiguration model, and awaits that model's Parse. The assembly-level
 * Dependency attribute registers this class so Xamarin.Forms DependencyService can return it for
 * IManagedConfiguration. Control runs in one pass: fetch the bundle, stop when there is none,
 * record in GlobalVariables whether any key is set, build the model, then forward it.
 */
using System.Threading.Tasks;
using PRIRADEX.bellatia.MobileClient.DependencyServices.Interfaces;
using PRIRADEX.bellatia.MobileClient.Models.ManagedConfiguration;
using PRIRADEX.bellatia.MobileClient.PersistentStorage;
using static PRIRADEX.bellatia.MobileClient.Droid.Service.ManagedConfiguration.ManagedConfiguration;

[assembly: Xamarin.Forms.Dependency(typeof(PRIRADEX.bellatia.MobileClient.Droid.Service.DependencyService.ManagedConfiguration))]
namespace PRIRADEX.bellatia.MobileClient.Droid.Service.DependencyService
{
    /// <summary>
    /// Reads the app restrictions that a device management system hands the app and applies them.
    /// A key that is not set leaves a switch open, the theme and the error-report consent as they are.
    /// </summary>
    public class ManagedConfiguration : IManagedConfiguration
    {
        public async Task Parse()
        {
            var bundle = GetManagedConfiguration();
            // With no bundle, HasManagedConfiguration keeps its earlier value and the shared
            // handler is not called.
            if (bundle == null)
                return;

            // An empty bundle sets the flag to false but does not return, so a model built only
            // from the third arguments is still forwarded.
            GlobalVariables.HasManagedConfiguration = bundle.KeySet().Count > 0;

            // The arguments are positional, so swapping two entries of the same type still
            // compiles but puts one setting into another's field. Reading the stored SendErrorLogs
            // here means DatabaseFactory.CurrentDatabase() must already be available when Parse
            // runs.
            var managedConfiguration = new DependencyServices.Models.ManagedConfiguration(
                ParseString(SettingNames.DefaultAppLanguage, bundle),
                ParseString(SettingNames.RemarkDisplayLanguage, bundle),
                ParseInt(SettingNames.DefaultTheme, bundle, -1),
                ParseBool(SettingNames.SendErrorLogs, bundle, DatabaseFactory.CurrentDatabase().ApplicationSettings.SendErrorLogs),
                ParseBool(SettingNames.AllowChangingSendingErrorLogs, bundle, true),
                ParseBool(SettingNames.AllowEmailRegistration, bundle, true),
                ParseBool(SettingNames.AllowCodeRegistration, bundle, true),
                ParseString(SettingNames.RemarkGroupId, bundle),
                ParseString(SettingNames.EmailAddress, bundle),
                ParseString(SettingNames.Region, bundle),
                ParseString(SettingNames.Code, bundle),
                ParseBool(SettingNames.AllowLogout, bundle, true),
                ParseString(SettingNames.SupportEmailAddress, bundle),
                ParseString(SettingNames.IntuneApplicationID, bundle),
                ParseString(SettingNames.IntuneRedirectUri, bundle),
                ParseString(SettingNames.AzureActiveDirectoryEmailFieldName, bundle),
                ParseString(SettingNames.AzureActiveDirectoryRemarkGroupFieldName, bundle),
                ParseInt(SettingNames.HistoryOffset, bundle, Constants.HistoryExpirationOffset),
                ParseString(SettingNames.Categories, bundle),
                ParseString(SettingNames.UpdateSource, bundle),
                ParseString(SettingNames.CodeRegistrations, bundle),
                ParseString(SettingNames.EmailRegistrations, bundle),
                ParseString(SettingNames.IntuneRegistrations, bundle));

            // Because this is awaited, Parse finishes only after the shared handler does, and any
            // exception from the handler reaches the caller.
            await DependencyServices.ManagedConfiguration.Parse(managedConfiguration);
        }
    }
}
