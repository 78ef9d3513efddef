/*
 * Builds a user-agent string from app and device information, caches it in a static field and
 * exposes the builder through a delegate that callers can replace. Reset clears the cache and
 * restores every default.
 */
using System;

using PRIRADEX.bellatia.MobileClient.DependencyServices;

namespace PRIRADEX.bellatia.MobileClient.UserAgent
{
    public static class UserAgentFactory
    {
        #region Fields
        /// <summary>
        /// This field is null until Create first runs and empty after Reset. Create treats both
        /// values as not built.
        /// </summary>
        private static string _userAgent;
        #endregion

        #region Properties
        /// <summary>
        /// Create reads this only when it builds the string. Changing it after that has no effect
        /// until Reset clears the cache.
        /// </summary>
        public static bool IncludeDeviceModel { get; set; } = true;
        public static Func<string> UserAgent { get; set; } = new Func<string>(Create);
        #endregion

        #region Methods
        private static string Create()
        {
            if (!string.IsNullOrWhiteSpace(_userAgent))
                return _userAgent;

            var appInfo = ApplicationInfo.Instance;
            var appVersion = appInfo.AppName();
            var version = appInfo.AppVersion();

            var deviceInfo = DeviceInfo.Instance;
            var operatingSystem = deviceInfo.GetOperatingSystem();
            var operatingSystemVersion = deviceInfo.GetOperatingSystemVersion();
            // Because of ToLower, the check ignores case, so an app name containing "DEV" also
            // adds " Dev".
            var appCenter = appVersion.ToLower().Contains("dev") ? " Dev" : string.Empty;

            // Example: version 1.2 on Android 10 with model Pixel 5 gives "PRIRADEX-bellatia
            // MobileClient 1.2 - Android 10 - Pixel 5".
            _userAgent = $"PRIRADEX-bellatia MobileClient{appCenter} {version} - {operatingSystem} {operatingSystemVersion}";

            if (IncludeDeviceModel)
            {
                var deviceModel = deviceInfo.GetModel();
                _userAgent = $"{_userAgent} - {deviceModel}";
            }

            return _userAgent;
        }

        public static void Reset()
        {
            _userAgent = string.Empty;
            IncludeDeviceModel = true;
            // This restores the built-in builder if a caller replaced UserAgent.
            UserAgent = new Func<string>(Create);
        }
        #endregion
    }
}
