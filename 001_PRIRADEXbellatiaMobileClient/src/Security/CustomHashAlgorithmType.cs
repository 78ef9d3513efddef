/*
 * Hash algorithm for ICrypto.GetHash: SHA-1 (0) or SHA-256 (1).
 */
namespace PRIRADEX.bellatia.MobileClient.Security {
	public enum CustomHashAlgorithmType {
		Sha1 = 0,
		Sha256 = 1
	}
}
