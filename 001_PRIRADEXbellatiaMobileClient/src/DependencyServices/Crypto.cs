/*
 * Routes decryption, signature checks and hashing from shared code to the ICrypto implementation
 * that the Xamarin.Forms DependencyService resolves, looked up anew on each call. Callers that
 * omit keySize get 256, and all arguments pass through unchanged.
 */
using Xamarin.Forms;

using PRIRADEX.bellatia.MobileClient.DependencyServices.Interfaces;
using PRIRADEX.bellatia.MobileClient.Security;

namespace PRIRADEX.bellatia.MobileClient.DependencyServices
{
    public class Crypto : ICrypto
    {
        public static Crypto Instance { get; } = new Crypto();

        /// <summary>
        /// Default for every keySize parameter below; because it is a const, the value is baked
        /// into call sites at compile time.
        /// </summary>
        private const int KeySize = 256;

        public string GetDecryptedString(byte[] encryptedContent, byte[] keyBlob, byte[] cryptoInitializationVector, int keySize = KeySize)
            => DependencyService.Get<ICrypto>().GetDecryptedString(encryptedContent, keyBlob, cryptoInitializationVector, keySize);

        /// <summary>
        /// Same as the overload above, but takes the key as a string instead of raw bytes.
        /// </summary>
        public string GetDecryptedString(byte[] encryptedContent, string keyString, byte[] cryptoInitializationVector, int keySize = KeySize)
            => DependencyService.Get<ICrypto>().GetDecryptedString(encryptedContent, keyString, cryptoInitializationVector, keySize);

        public bool IsSignatureValid(byte[] signature, byte[] content, byte[] keyBlob, byte[] cryptoInitializationVector, int keySize = KeySize)
            => DependencyService.Get<ICrypto>().IsSignatureValid(signature, content, keyBlob, cryptoInitializationVector, keySize);

        public string GetHash(CustomHashAlgorithmType hashAlgorithm, byte[] contentBytes)
            => DependencyService.Get<ICrypto>().GetHash(hashAlgorithm, contentBytes);
    }
}
