/*
 * Contract for decrypting bytes to a string, with the key given as a byte blob or a string, and
 * for checking signatures. Each of these calls also takes an initialization vector and a key size.
 * Hashing is chosen by CustomHashAlgorithmType.
 */
namespace PRIRADEX.bellatia.MobileClient.DependencyServices.Interfaces {
	public interface ICrypto {
		string GetDecryptedString(byte[] encryptedContent, byte[] keyBlob, byte[] cryptoInitializationVector, int keySize);

		string GetDecryptedString(byte[] encryptedContent, string keyString, byte[] cryptoInitializationVector, int keySize);

		bool IsSignatureValid(byte[] signature, byte[] content, byte[] keyBlob, byte[] cryptoInitializationVector, int keySize);

		string GetHash(Security.CustomHashAlgorithmType hashAlgorithm, byte[] contentBytes);
	}
}
