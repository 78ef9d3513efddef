/*
 * Which kind of entry is absent: nothing, remark, category or error log.
 */
namespace PRIRADEX.bellatia.MobileClient.NoEntryAvailable {
	public enum NoEntryAvailableType {
		Nothing = 0,
		Remark = 1,
		Category = 2,
		ErrorLog = 3
	}
}
