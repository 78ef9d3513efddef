/*
 * Which remark time a date comes from: start, end, or a resolve-message time.
 */
namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.Enums {
	public enum RemarkDateTimeSource {
		Unknown = 0,
		StartTime = 1,
		EndTime = 2,
		ResolveMessageEndTime = 4,
		ResolveMessageStartTime = 8
	}
}
