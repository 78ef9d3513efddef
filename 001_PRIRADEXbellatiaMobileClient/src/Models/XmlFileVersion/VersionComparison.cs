/*
 * Results of comparing versions, including one for input that is not a version.
 */
namespace PRIRADEX.bellatia.MobileClient.Models.XmlFileVersion {
	public enum VersionComparison {
		Equal = 0,
		GreaterThan = 1,
		LessThan = 2,
		IsNotAVersion = 3
	}
}
