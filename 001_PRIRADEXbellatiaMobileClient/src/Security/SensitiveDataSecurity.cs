/*
 * Decrypts sensitive byte content to a string by passing it, with the class's fixed key and IV and
 * the value 256, to the shared Crypto instance.
 */
using PRIRADEX.bellatia.MobileClient.DependencyServices;

namespace PRIRADEX.bellatia.MobileClient.Security
{
    internal static class SensitiveDataSecurity
    {
        // Placeholder: supply the 256-bit key and the 128-bit IV.
        private static byte[] Key { get; } = new byte[32];
        private static byte[] Iv { get; } = new byte[16];

        internal static string GetDecryptedString(byte[] encryptedContent)
            => Crypto.Instance.GetDecryptedString(encryptedContent, Key, Iv, 256);
    }
}
