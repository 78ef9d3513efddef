/*
 * Decrypts AES-CBC content with PKCS7 padding into UTF-8 text, computes Base64 hashes, and checks
 * signatures by comparing a content hash with a decrypted signature. Both decryption overloads end
 * in the byte-key one, which builds its provider through CreateCryptoProvider. Any failure there
 * is logged and turned into an empty string rather than thrown.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using PRIRADEX.bellatia.MobileClient.DependencyServices.Interfaces;
using PRIRADEX.bellatia.MobileClient.ErrorLogging;
using PRIRADEX.bellatia.MobileClient.Security;

[assembly: Xamarin.Forms.Dependency(typeof(PRIRADEX.bellatia.MobileClient.Droid.Service.DependencyService.Crypto))]
namespace PRIRADEX.bellatia.MobileClient.Droid.Service.DependencyService
{
    public class Crypto : ICrypto
    {
        public string GetDecryptedString(byte[] encryptedContent, byte[] keyBlob, byte[] cryptoInitializationVector, int keySize)
        {
            var cryptoProvider = CreateCryptoProvider(keyBlob, cryptoInitializationVector, keySize);
            var decryptor = cryptoProvider.CreateDecryptor();
            try
            {
                // The whole input is processed in one final call, which also strips the PKCS7
                // padding.
                var decryptContent = decryptor.TransformFinalBlock(encryptedContent, 0, encryptedContent.Length);
                cryptoProvider.Clear();
                return Encoding.UTF8.GetString(decryptContent);
            }
            catch (Exception ex)
            {
                CloudLogger.LogException(ex, "981F");
            }

            return string.Empty;
        }

        /// <summary>
        /// The key is derived with PBKDF2 using the IV as salt, taking keySize / 8 bytes; 256 bits
        /// gives a 32-byte key.
        /// </summary>
        public string GetDecryptedString(byte[] encryptedContent, string keyString, byte[] cryptoInitializationVector, int keySize)
        {
            var keyProvider = new Rfc2898DeriveBytes(keyString, cryptoInitializationVector);
            return GetDecryptedString(encryptedContent, keyProvider.GetBytes(Convert.ToInt32(keySize / 8)), cryptoInitializationVector, keySize);
        }

        /// <summary>
        /// The signature must decrypt to the Base64 SHA-1 of the content, a 28-character string for
        /// its 20 bytes. A failed decryption returns empty text, which never matches.
        /// </summary>
        public bool IsSignatureValid(byte[] signature, byte[] content, byte[] keyBlob, byte[] cryptoInitializationVector, int keySize)
        {
            var hashValue = GetHash(CustomHashAlgorithmType.Sha1, content);
            var hashPlain = GetDecryptedString(signature, keyBlob, cryptoInitializationVector, keySize);

            return hashValue == hashPlain;
        }

        public string GetHash(CustomHashAlgorithmType hashAlgorithm, byte[] contentBytes)
        {
            var hashProvider = CreateHashProvider(hashAlgorithm);
            var hash = hashProvider.ComputeHash(contentBytes);

            return Convert.ToBase64String(hash);
        }

        private static AesCryptoServiceProvider CreateCryptoProvider(byte[] keyBlob, byte[] initializationVector, int keySize)
        {
            var cryptoProvider = new AesCryptoServiceProvider
            {
                KeySize = keySize,
                Key = keyBlob,
                Padding = PaddingMode.PKCS7,
                Mode = CipherMode.CBC,
                IV = initializationVector
            };
            return cryptoProvider;
        }

        /// <summary>
        /// Any value other than Sha256 gives SHA-1.
        /// </summary>
        private static HashAlgorithm CreateHashProvider(CustomHashAlgorithmType hashAlgorithm)
        {
            if (hashAlgorithm == CustomHashAlgorithmType.Sha256)
            {
                return new SHA256CryptoServiceProvider();
            }

            return new SHA1CryptoServiceProvider();
        }
    }
}
