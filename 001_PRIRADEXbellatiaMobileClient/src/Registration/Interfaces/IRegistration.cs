/*
 * Contract reporting which RegistrationTypes flags the implementation supports.
 */
namespace PRIRADEX.bellatia.MobileClient.Registration.Interfaces {
	public interface IRegistration {
		Enums.RegistrationTypes GetSupportedRegistrationTypes();
	}
}
