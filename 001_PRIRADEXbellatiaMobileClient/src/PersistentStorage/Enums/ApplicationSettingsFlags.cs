/*
 * Combinable settings bits, for example IsFirstStart | PreventRegistrationByMail = 1 + 8 = 9.
 */
using System;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.Enums {
	[Flags]
	public enum ApplicationSettingsFlags {
		Nothing = 0,
		IsFirstStart = 1,
		OpenUnreadMessages = 2,
		PreventChangingSendErrorLogs = 4,
		PreventRegistrationByMail = 8,
		PreventRegistrationByCode = 16
	}
}
