/*
 * Log severities with power-of-two values, from Debug (1) to Error (8); Unknown is 0.
 */
namespace PRIRADEX.bellatia.MobileClient.ErrorLogging.Models {
	public enum LogLevel {
		Unknown = 0,
		Debug = 1,
		Information = 2,
		Warning = 4,
		Error = 8
	}
}
