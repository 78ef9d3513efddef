// Stand-in for Mono.Android (Android.Content.PM): the package manager reads the app's identity from
// the AndroidManifest.xml beside the running program. Not the real platform.
using System;
using System.IO;
using System.Xml.Linq;

namespace Android.Content.PM
{
    #region Enums

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400
    }

    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    [Flags]
    public enum PackageInfoFlags
    {
        Activities = 1
    }

    #endregion

    #region PackageManager

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; internal set; }

        public string VersionName { get; internal set; }

        public int VersionCode { get; internal set; }
    }

    public partial class PackageManager : Java.Lang.Object
    {
        internal static readonly PackageManager Shared = new PackageManager();
        private static PackageInfo _manifest;

        private PackageManager()
        {
        }

        /// <summary>The app's own package: package, android:versionName and android:versionCode of AndroidManifest.xml beside the program.</summary>
        internal static PackageInfo Manifest => _manifest ??= ReadManifest();

        /// <summary>
        /// The flags are ignored, and only the app's own package from the manifest is known here,
        /// so any other name throws. Android finds every installed package.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            if (packageName != Manifest.PackageName)
            {
                throw new NameNotFoundException(packageName);
            }

            return new PackageInfo { PackageName = Manifest.PackageName, VersionName = Manifest.VersionName, VersionCode = Manifest.VersionCode };
        }

        private static PackageInfo ReadManifest()
        {
            var path = Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml");
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("The app's AndroidManifest.xml is not beside the program.", path);
            }

            XNamespace android = "http://schemas.android.com/apk/res/android";
            var root = XDocument.Load(path).Root;

            return new PackageInfo
            {
                PackageName = (string)root.Attribute("package"),
                VersionName = (string)root.Attribute(android + "versionName"),
                VersionCode = int.TryParse((string)root.Attribute(android + "versionCode"), out var code) ? code : 0
            };
        }

        public class NameNotFoundException : Exception
        {
            public NameNotFoundException(string name) : base(name)
            {
            }
        }
    }

    #endregion
}
