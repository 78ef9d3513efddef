// Stand-in for Xamarin.Essentials: AppInfo. Not the real library.
// The values come from the app's Android manifest, the file AndroidManifest.xml beside the running
// program: android:versionName and android:versionCode of its manifest element.
using System;
using System.IO;
using System.Xml.Linq;

namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        private static readonly XNamespace Android = "http://schemas.android.com/apk/res/android";
        private static readonly Lazy<XElement> Manifest =
            new Lazy<XElement>(() => XDocument.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml")).Root);

        public static string VersionString => (string)Manifest.Value.Attribute(Android + "versionName");

        public static string BuildString => (string)Manifest.Value.Attribute(Android + "versionCode");
    }
}
