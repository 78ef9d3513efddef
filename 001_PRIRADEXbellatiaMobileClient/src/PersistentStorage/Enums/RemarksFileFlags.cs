/*
 * Combinable remarks-file state bits, for example IsIncompatible | IsNotFound = 2 + 4 = 6.
 */
using System;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.Enums {
	[Flags]
	public enum RemarksFileFlags {
		Nothing = 0,
		IsLoadedSuccessfullyAtLeastOnce = 1,
		IsIncompatible = 2,
		IsNotFound = 4
	}
}
