/*
 * Kind of remark fragment: the remark itself, a status update, or a resolve.
 */
namespace PRIRADEX.bellatia.MobileClient.Services.Models {
	public enum RemarkFragmentType {
		Remark = 0,
		StatusUpdate = 1,
		Resolve = 2
	}
}
