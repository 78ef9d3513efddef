/*
 * Reports the device model, operating system and system version to shared code through the
 * dependency service.
 */
using PRIRADEX.bellatia.MobileClient.DependencyServices.Interfaces;
using PRIRADEX.bellatia.MobileClient.Models.DeviceInfo;

[assembly: Xamarin.Forms.Dependency(typeof(PRIRADEX.bellatia.MobileClient.Droid.Service.DependencyService.DeviceInfo))]
namespace PRIRADEX.bellatia.MobileClient.Droid.Service.DependencyService
{
    public class DeviceInfo : IDeviceInfo
    {
        public string GetModel()
        {
            // Joins the manufacturer and the model with a single space.
            return $"{Android.OS.Build.Manufacturer} {Android.OS.Build.Model}";
        }

        public OperatingSystem GetOperatingSystem()
        {
            return OperatingSystem.Android;
        }

        public string GetOperatingSystemVersion()
        {
            // Returns the user-visible release string, not the API level.
            return Android.OS.Build.VERSION.Release;
        }
    }
}
