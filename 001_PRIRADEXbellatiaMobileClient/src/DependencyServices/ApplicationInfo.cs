/*
 * Gives shared code one static entry point for the app version, the app name, the store page and
 * the license list. Each member looks up the registered IApplicationInfo through the Xamarin.Forms
 * DependencyService on every call and returns that implementation's result.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Xamarin.Forms;

using PRIRADEX.bellatia.MobileClient.DependencyServices.Interfaces;
using PRIRADEX.bellatia.MobileClient.Licenses.Models;

namespace PRIRADEX.bellatia.MobileClient.DependencyServices
{
    public class ApplicationInfo : IApplicationInfo
    {
        public static ApplicationInfo Instance { get; } = new ApplicationInfo();

        public string AppVersion() =>
            DependencyService.Get<IApplicationInfo>().AppVersion();

        public string AppName() =>
            DependencyService.Get<IApplicationInfo>().AppName();

        /// <summary>
        /// Awaits the resolved implementation's task, so any exception it throws reaches the caller
        /// here.
        /// </summary>
        public async Task OpenStoreEntry() =>
            await DependencyService.Get<IApplicationInfo>().OpenStoreEntry();

        public List<License> GetLicenses() =>
            DependencyService.Get<IApplicationInfo>().GetLicenses();
    }
}
