/*
 * Combinable registration types, for example Default | Code = 1 + 8 = 9.
 */
using System;

namespace PRIRADEX.bellatia.MobileClient.Registration.Enums {
	[Flags]
	public enum RegistrationTypes {
		None = 0,
		Default = 1,
		AzureAd = 2,
		ManagedConfiguration = 4,
		Code = 8
	}
}
