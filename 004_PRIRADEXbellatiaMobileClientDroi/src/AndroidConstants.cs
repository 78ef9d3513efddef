/*
 * Holds a settable static Activity reference for Android-side service code.
 */
using Android.App;

namespace PRIRADEX.bellatia.MobileClient.Droid.Service
{
    public static class AndroidConstants
    {

        public static Activity Activity { get; set; }
    }
}
