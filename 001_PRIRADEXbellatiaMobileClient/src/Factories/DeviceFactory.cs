/*
 * Reports the running platform through the settable OperatingSystem delegate, which by default
 * asks EssentialsFactory. IsAndroid and IsIos call the delegate on each read, and Reset puts the
 * default delegate back.
 */
using System;
using PRIRADEX.bellatia.MobileClient.Essentials;
using Xamarin.Essentials;

namespace PRIRADEX.bellatia.MobileClient.Factories
{
    public static class DeviceFactory
    {
        public static Func<DevicePlatform> OperatingSystem { get; set; } = GetOperatingSystem;

        #region Get

        private static DevicePlatform GetOperatingSystem()
        {
            return EssentialsFactory.CurrentEssentials().DevicePlatform;
        }

        #endregion

        public static bool IsAndroid => OperatingSystem() == DevicePlatform.Android;
        public static bool IsIos => OperatingSystem() == DevicePlatform.iOS;

        public static void Reset()
        {
            OperatingSystem = GetOperatingSystem;
        }
    }
}
