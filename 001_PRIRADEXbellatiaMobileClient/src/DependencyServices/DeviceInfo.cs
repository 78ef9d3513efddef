/*
 * Exposes the device model, the operating system and its version through a static instance. Each
 * member fetches the IDeviceInfo registered with the Xamarin.Forms DependencyService and returns
 * its answer.
 */
using Xamarin.Forms;
using PRIRADEX.bellatia.MobileClient.DependencyServices.Interfaces;
using PRIRADEXModels = PRIRADEX.bellatia.MobileClient.Models.DeviceInfo;

namespace PRIRADEX.bellatia.MobileClient.DependencyServices
{
    public class DeviceInfo : IDeviceInfo
    {
        public static DeviceInfo Instance { get; } = new DeviceInfo();

        public string GetModel() =>
            DependencyService.Get<IDeviceInfo>().GetModel();

        /// <summary>
        /// Returns the app's own OperatingSystem model type, not System.OperatingSystem.
        /// </summary>
        public PRIRADEXModels.OperatingSystem GetOperatingSystem() =>
            DependencyService.Get<IDeviceInfo>().GetOperatingSystem();

        public string GetOperatingSystemVersion() =>
            DependencyService.Get<IDeviceInfo>().GetOperatingSystemVersion();
    }
}
