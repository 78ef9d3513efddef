/*
 * Reads the app's managed configuration, meaning the restrictions bundle set by a device
 * administrator, and pulls typed values from it with defaults for missing keys.
 */
using Android.App;
using Android.Content;
using Android.OS;

namespace PRIRADEX.bellatia.MobileClient.Droid.Service.ManagedConfiguration
{
    public static class ManagedConfiguration
    {
        public static Bundle GetManagedConfiguration()
        {
            var restrictionsManager =
                Application.Context.GetSystemService(Context.RestrictionsService) as RestrictionsManager;

            // Returns null when the restrictions service is unavailable, while the Parse helpers
            // expect a non-null bundle.
            return restrictionsManager?.ApplicationRestrictions;
        }

        public static string ParseString(string key, BaseBundle managedConfiguration)
        {
            // A missing key gives an empty string, while ParseInt and ParseBool return the
            // caller's default.
            return managedConfiguration.ContainsKey(key) ? managedConfiguration.GetString(key) : string.Empty;
        }

        public static int ParseInt(string key, BaseBundle managedConfiguration, int defaultValue = 0)
        {
            return managedConfiguration.ContainsKey(key) ? managedConfiguration.GetInt(key) : defaultValue;
        }

        public static bool ParseBool(string key, BaseBundle managedConfiguration, bool defaultValue = false)
        {
            return managedConfiguration.ContainsKey(key) ? managedConfiguration.GetBoolean(key) : defaultValue;
        }
    }
}
