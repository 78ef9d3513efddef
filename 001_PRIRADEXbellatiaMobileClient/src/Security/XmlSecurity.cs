/*
 * Decrypts content and checks signatures through the shared Crypto instance, passing the value 256
 * on every call. The caller always supplies the initialization vector, and the stored key is used
 * unless a string key is given.
 */
using PRIRADEX.bellatia.MobileClient.DependencyServices;

namespace PRIRADEX.bellatia.MobileClient.Security
{
    internal static class XmlSecurity
    {
        // Placeholder: supply the 256-bit key.
        private static byte[] Key { get; } = new byte[32];

        internal static string GetDecryptedString(byte[] encryptedContent, byte[] initializationVector)
            => Crypto.Instance.GetDecryptedString(encryptedContent, Key, initializationVector, 256);

        /// <summary>
        /// Takes the key as a string instead of the stored byte key.
        /// </summary>
        internal static string GetDecryptedString(byte[] encryptedContent, string key, byte[] initializationVector)
            => Crypto.Instance.GetDecryptedString(encryptedContent, key, initializationVector, 256);

        /// <summary>
        /// Uses the same stored key as the first decryption overload.
        /// </summary>
        internal static bool IsSignatureValid(byte[] signature, byte[] content, byte[] initializationVector)
            => Crypto.Instance.IsSignatureValid(signature, content, Key, initializationVector, 256);
    }
}
