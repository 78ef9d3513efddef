/*
 * Error kinds: unknown, user attributes not loaded, and registration not possible.
 */
namespace PRIRADEX.bellatia.MobileClient.Error.Enums {
	public enum ErrorTypes {
		Unknown = 0,
		ActiveDirectoryErrorUserAttributesNotLoaded = 1,
		ConfigurationErrorRegistrationNotPossible = 2
	}
}
