/*
 * Confirmation states: Confirmed is 0, followed by Pending, Disabled and Enabled.
 */
namespace PRIRADEX.bellatia.MobileClient.Models.Remark.Enums {
	public enum ConfirmationState {
		Confirmed = 0,
		Pending = 1,
		Disabled = 2,
		Enabled = 3
	}
}
