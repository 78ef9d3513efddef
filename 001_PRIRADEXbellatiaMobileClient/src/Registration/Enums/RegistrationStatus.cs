/*
 * Registration states as power-of-two values, with None as 0.
 */
namespace PRIRADEX.bellatia.MobileClient.Registration.Enums {
	public enum RegistrationStatus {
		None = 0,
		Completed = 1,
		Pending = 2,
		WaitingForVerification = 4,
		Removed = 8
	}
}
