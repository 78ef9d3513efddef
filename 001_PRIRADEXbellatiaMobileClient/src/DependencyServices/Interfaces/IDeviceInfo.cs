/*
 * Contract reporting the device model, the operating system enum value and the operating system
 * version string.
 */
namespace PRIRADEX.bellatia.MobileClient.DependencyServices.Interfaces {
	public interface IDeviceInfo {
		string GetModel();

		MobileClient.Models.DeviceInfo.OperatingSystem GetOperatingSystem();

		string GetOperatingSystemVersion();
	}
}
