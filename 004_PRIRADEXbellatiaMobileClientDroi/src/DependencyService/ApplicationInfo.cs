/*
 * Supplies app facts and actions to shared code through the Xamarin.Forms dependency service.
 * These are the version name and package name read from the package manager, a jump to the app's
 * store page, and the list of third-party licenses to display. The license list joins a fixed set
 * of Android-side entries with those returned by an ILicenseHelper that is resolved at call time,
 * so that helper must be registered before GetLicenses runs.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using PRIRADEX.bellatia.MobileClient.DependencyServices.Interfaces;
using PRIRADEX.bellatia.MobileClient.Droid.Service.Interfaces;
using PRIRADEX.bellatia.MobileClient.Licenses.Models;

[assembly: Xamarin.Forms.Dependency(typeof(PRIRADEX.bellatia.MobileClient.Droid.Service.DependencyService.ApplicationInfo))]
namespace PRIRADEX.bellatia.MobileClient.Droid.Service.DependencyService
{
    public class ApplicationInfo : IApplicationInfo
    {
        public string AppVersion()
        {
            var context = Application.Context;
            return context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
        }

        /// <summary>
        /// Returns the package name, not a display label, from the same PackageInfo lookup that
        /// AppVersion uses.
        /// </summary>
        public string AppName()
        {
            var context = Application.Context;
            return context.PackageManager.GetPackageInfo(context.PackageName, 0).PackageName;
        }

        /// <summary>
        /// The market scheme opens the store app. If no activity handles it, StartActivity throws
        /// ActivityNotFoundException and the same page is opened by its web address instead. All
        /// work happens synchronously and a completed task is returned.
        /// </summary>
        public Task OpenStoreEntry()
        {
            var activity = AndroidConstants.Activity;
            try
            {
                var intent = new Intent(Intent.ActionView, Uri.Parse("market://details?id=priradex.bellatia.mobileclient"));
                activity.StartActivity(intent);
            }
            catch (ActivityNotFoundException)
            {
                var intent = new Intent(Intent.ActionView, Uri.Parse($"https://play.google.com/store/apps/details?id=priradex.bellatia.mobileclient"));
                activity.StartActivity(intent);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// A new list is built on each call. The four fixed entries come first, and the helper's
        /// entries follow in the order the helper returns them.
        /// </summary>
        public List<License> GetLicenses()
        {
            var licenses = new List<License>
            {
                new License
                {
                    Name = "Android Support Library C# bindings for Xamarin",
                    LicenseName = "The MIT License (MIT)",
                    Copyright = "Copyright (c) .NET Foundation Contributors",
                    Link = "https://raw.githubusercontent.com/xamarin/AndroidSupportComponents/master/LICENSE.md"
                },
                new License
                {
                    Name = "AndroidX for Xamarin.Android",
                    LicenseName = "The MIT License (MIT)",
                    Copyright = "Copyright (c) .NET Foundation Contributors",
                    Link = "https://raw.githubusercontent.com/xamarin/AndroidX/master/LICENSE.md"
                },
                new License
                {
                    Name = "Xamarin Component for Google Play Services Client Library",
                    LicenseName = "The MIT License (MIT)",
                    Copyright = "Copyright (c) .NET Foundation Contributors",
                    Link = "https://raw.githubusercontent.com/xamarin/GooglePlayServicesComponents/master/LICENSE.md"
                },
                new License
                {
                    Name = "Xamarin Component for Microsoft Azure Notification Hubs",
                    LicenseName = "The MIT License (MIT)",
                    Copyright = "Copyright (c) .NET Foundation Contributors",
                    Link = "https://raw.githubusercontent.com/xamarin/XamarinComponents/master/XPlat/AzureMessaging/component/License.md"
                }
            };

            var customLicenses = Xamarin.Forms.DependencyService.Get<ILicenseHelper>().GetLicenses();

            licenses.AddRange(customLicenses);

            return licenses;
        }
    }
}
