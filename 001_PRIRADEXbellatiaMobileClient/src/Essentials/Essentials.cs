/*
 * Wraps Xamarin.Essentials device services behind IEssentials: app version, platform, opening
 * URIs, main-thread dispatch, connectivity and typed key-value preferences. A shared instance is
 * created with the type, and its constructor subscribes to the platform connectivity event. That
 * event is re-raised as ConnectivityChanged, carrying a plain online flag and a null sender.
 */
using System;
using System.Threading.Tasks;
using PRIRADEX.bellatia.MobileClient.ErrorLogging;
using Xamarin.Essentials;

namespace PRIRADEX.bellatia.MobileClient.Essentials
{
    public class Essentials : IEssentials
    {
        public static IEssentials Instance { get; } = new Essentials();
        public event EventHandler<bool> ConnectivityChanged;

        /// <summary>
        /// Android parses the version string and other platforms the build string. Version.Parse
        /// throws unless the text is dotted numbers, so "2.3.1" parses but "2.3-beta" does not.
        /// </summary>
        public Version ApplicationVersion { get; } = DeviceInfo.Platform == DevicePlatform.Android ? Version.Parse(AppInfo.VersionString) : Version.Parse(AppInfo.BuildString);

        public Essentials()
        {
            Connectivity.ConnectivityChanged += ConnectivityOnConnectivityChanged;
        }

        public DevicePlatform DevicePlatform => DeviceInfo.Platform;

        /// <summary>
        /// Launch errors are logged remotely and turned into false, so callers only ever see a
        /// boolean.
        /// </summary>
        public async Task<bool> TryOpenUriAsync(string uri)
        {
            try
            {
                return await Launcher.TryOpenAsync(uri);
            }
            catch (Exception e)
            {
                CloudLogger.LogException(e, "0764");
                return false;
            }
        }

        public void BeginInvokeOnMainThread(Action action)
        {
            MainThread.BeginInvokeOnMainThread(action);
        }

        public bool IsOnline()
        {
            return IsOnline(Connectivity.NetworkAccess);
        }

        public bool PreferencesContainsKey(string key)
        {
            return Preferences.ContainsKey(key);
        }

        public void ClearPreferences()
        {
            Preferences.Clear();
        }

        public string GetPreference(string key, string defaultValue)
        {
            return Preferences.Get(key, defaultValue);
        }

        public void SetPreference(string key, string value)
        {
            Preferences.Set(key, value);
        }

        public bool GetPreference(string key, bool defaultValue)
        {
            return Preferences.Get(key, defaultValue);
        }

        public void SetPreference(string key, bool value)
        {
            Preferences.Set(key, value);
        }

        public int GetPreference(string key, int defaultValue)
        {
            return Preferences.Get(key, defaultValue);
        }

        public void SetPreference(string key, int value)
        {
            Preferences.Set(key, value);
        }

        public long GetPreference(string key, long defaultValue)
        {
            return Preferences.Get(key, defaultValue);
        }

        public void SetPreference(string key, long value)
        {
            Preferences.Set(key, value);
        }

        /// <summary>
        /// The flag is computed from the access value carried by the event rather than by querying
        /// current state again.
        /// </summary>
        private void ConnectivityOnConnectivityChanged(object sender, ConnectivityChangedEventArgs eventArgs)
        {
            ConnectivityChanged?.Invoke(null, IsOnline(eventArgs.NetworkAccess));
        }

        /// <summary>
        /// Only full Internet access counts as online; None, Local, ConstrainedInternet and Unknown
        /// all give false.
        /// </summary>
        private bool IsOnline(NetworkAccess networkAccess)
        {
            return networkAccess == NetworkAccess.Internet;
        }
    }
}
