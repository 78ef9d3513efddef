// Stand-in for Xamarin.Essentials: Platform and Permissions. Not the real library.
// The Android activity and bundle are taken as object, so this assembly needs no Android stand-in.
using System.Threading;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        /// <summary>
        /// Called from the activity's OnCreate on the main thread, whose loop becomes
        /// MainThread.MainContext unless the device program has set one.
        /// </summary>
        public static void Init(object activity, object bundle)
        {
            MainThread.MainContext ??= SynchronizationContext.Current;
        }

        /// <summary>
        /// Nothing in the app asks for a permission through this library, so no request waits
        /// for the result.
        /// </summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, object grantResults)
        {
        }
    }

    /// <summary>
    /// Only named by a using alias in the activity; no member is called.
    /// </summary>
    public static class Permissions
    {
    }
}
