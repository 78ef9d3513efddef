// Stand-in for Mono.Android (Android.OS): Build and Bundle. The Android version is chosen by the
// device through the environment variable BELLATIA_ANDROID_SDK (API level, default 33).
// Not the real platform.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.OS
{
    #region Build

    public enum BuildVersionCodes
    {
        JellyBean = 16,
        Lollipop = 21,
        LollipopMr1 = 22,
        M = 23,
        N = 24,
        NMr1 = 25,
        O = 26,
        OMr1 = 27,
        P = 28,
        Q = 29,
        R = 30,
        S = 31,
        SV2 = 32,
        Tiramisu = 33,
        UpsideDownCake = 34,
        VanillaIceCream = 35,
        Baklava = 36
    }

    public static class Build
    {
        /// <summary>
        /// Manufacturer and Model are fixed values in this stub. On Android they come from the
        /// device's build.
        /// </summary>
        public static string Manufacturer => "Generic";

        public static string Model => "Android device stand-in";

        public static class VERSION
        {
            private static readonly Dictionary<int, string> Releases = new Dictionary<int, string>
            {
                [16] = "4.1", [17] = "4.2", [18] = "4.3", [19] = "4.4", [21] = "5.0", [22] = "5.1", [23] = "6.0",
                [24] = "7.0", [25] = "7.1", [26] = "8.0.0", [27] = "8.1.0", [28] = "9", [29] = "10", [30] = "11",
                [31] = "12", [32] = "12", [33] = "13", [34] = "14", [35] = "15", [36] = "16"
            };

            /// <summary>API level from BELLATIA_ANDROID_SDK, else 33 (Android 13).</summary>
            public static BuildVersionCodes SdkInt { get; } =
                (BuildVersionCodes)(int.TryParse(Environment.GetEnvironmentVariable("BELLATIA_ANDROID_SDK"), out var sdk) && sdk > 0 ? sdk : 33);

            /// <summary>
            /// An API level missing from the table gives the number itself as the release. On
            /// Android the device reports its own release string.
            /// </summary>
            public static string Release => Releases.TryGetValue((int)SdkInt, out var release) ? release : ((int)SdkInt).ToString();
        }
    }

    #endregion

    #region Bundle

    /// <summary>A key-value map. Typed getters give the type's default for a missing key or a value of another type, as on Android.</summary>
    public class BaseBundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> Map = new Dictionary<string, object>();

        public bool ContainsKey(string key) => Map.ContainsKey(key);

        public ICollection<string> KeySet() => Map.Keys.ToList();

        public Java.Lang.Object Get(string key) => Map.TryGetValue(key, out var value) ? Wrap(value) : null;

        public string GetString(string key) => Map.TryGetValue(key, out var value) ? value as string : null;

        public int GetInt(string key) => Map.TryGetValue(key, out var value) && value is int i ? i : 0;

        public bool GetBoolean(string key) => Map.TryGetValue(key, out var value) && value is bool b && b;

        public void PutString(string key, string value) => Map[key] = value;

        public void PutInt(string key, int value) => Map[key] = value;

        public void PutBoolean(string key, bool value) => Map[key] = value;

        public override string ToString()
        {
            return "Bundle[{" + string.Join(", ", Map.Select(p => p.Key + "=" + Format(p.Value))) + "}]";
        }
    }

    public sealed class Bundle : BaseBundle
    {
        public Bundle()
        {
        }

        public Bundle(Bundle other)
        {
            foreach (var pair in other.Map)
            {
                Map[pair.Key] = pair.Value;
            }
        }
    }

    #endregion
}
