/*
 * Marks whether a time value is local (0) or UTC (1).
 */
namespace PRIRADEX.bellatia.MobileClient.Models.Remark.Enums {
	public enum TimeLocalization {
		Local = 0,
		Utc = 1
	}
}
