/*
 * Combinable flags whose values run downward as declared: Read 4, Displayed 2, Affected 1.
 */
using System;

namespace PRIRADEX.bellatia.MobileClient.Models.Remark.Enums {
	[Flags]
	public enum ConfirmationType {
		None = 0,
		Read = 4,
		Displayed = 2,
		Affected = 1
	}
}
