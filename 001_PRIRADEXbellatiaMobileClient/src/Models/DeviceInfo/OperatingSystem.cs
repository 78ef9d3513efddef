/*
 * Operating system a device reports: Android (0) or iOS (1).
 */
namespace PRIRADEX.bellatia.MobileClient.Models.DeviceInfo {
	public enum OperatingSystem {
		Android = 0,
		iOS = 1
	}
}
