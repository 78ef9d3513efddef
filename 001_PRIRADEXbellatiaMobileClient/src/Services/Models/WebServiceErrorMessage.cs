/*
 * Web service error kinds numbered 0 to 7, from DomainNotFound to MaximumAttemptsReached.
 */
namespace PRIRADEX.bellatia.MobileClient.Services.Models {
	public enum WebServiceErrorMessage {
		DomainNotFound = 0,
		DeviceNotFound = 1,
		UserBlocked = 2,
		RemarkgroupNotFound = 3,
		TokenInvalid = 4,
		RecipientUnknown = 5,
		CodeInvalid = 6,
		MaximumAttemptsReached = 7
	}
}
