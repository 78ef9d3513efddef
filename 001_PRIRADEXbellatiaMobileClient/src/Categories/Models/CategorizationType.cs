/*
 * Tells a category group (0) apart from a single category (1).
 */
namespace PRIRADEX.bellatia.MobileClient.Categories.Models {
	public enum CategorizationType {
		CategoryGroup = 0,
		Category = 1
	}
}
