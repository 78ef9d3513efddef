/*
 * Where a registration came from: unknown, manual, or managed configuration.
 */
namespace PRIRADEX.bellatia.MobileClient.Registration.Enums {
	public enum RegistrationSource {
		Unknown = 0,
		Manual = 1,
		ManagedConfiguration = 2
	}
}
