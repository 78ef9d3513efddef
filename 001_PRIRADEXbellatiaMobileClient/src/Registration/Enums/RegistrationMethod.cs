/*
 * Registration methods None, Mail, Code and Intune, with power-of-two values.
 */
namespace PRIRADEX.bellatia.MobileClient.Registration.Enums {
	public enum RegistrationMethod {
		None = 0,
		Mail = 1,
		Code = 2,
		Intune = 4
	}
}
