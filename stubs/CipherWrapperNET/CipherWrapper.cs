// Small working replacement for CipherWrapperNET.CipherWrapper (RSA key pairs, hashing, signing), handing on to
// System.Security.Cryptography: keys are RSA CSP blobs, the hash is SHA-256, signatures are PKCS#1 v1.5.
using System;
using System.Security.Cryptography;

namespace CipherWrapperNET
{
    public static class CipherWrapper
    {
        public const int CIPHER_SUCCESS = 0;
        public const int CIPHER_ERROR = 1;

        private const string HashName = "SHA256";

        /// <summary>
        /// A new RSA key pair of keySize bits: the private blob holds both halves, the public blob the public one.
        /// </summary>
        public static int GenerateRSAKeys(out byte[] privateKey, out byte[] publicKey, int keySize)
        {
            privateKey = null;
            publicKey = null;
            try
            {
                using (var rsa = new RSACryptoServiceProvider(keySize) { PersistKeyInCsp = false })
                {
                    privateKey = rsa.ExportCspBlob(true);
                    publicKey = rsa.ExportCspBlob(false);
                }
                return CIPHER_SUCCESS;
            }
            catch (Exception)
            {
                return CIPHER_ERROR;
            }
        }

        /// <summary>
        /// Hash of data for signing with (or checking against) the given key; the key must be a readable RSA key.
        /// </summary>
        public static int ComputeHash(byte[] data, out byte[] hash, byte[] key)
        {
            hash = null;
            if (data == null)
                return CIPHER_ERROR;
            try
            {
                using (ImportKey(key))
                using (var sha = SHA256.Create())
                {
                    hash = sha.ComputeHash(data);
                }
                return CIPHER_SUCCESS;
            }
            catch (Exception)
            {
                return CIPHER_ERROR;
            }
        }

        public static int CreateSign(byte[] privateKey, byte[] hash, out byte[] sign)
        {
            sign = null;
            try
            {
                using (var rsa = ImportKey(privateKey))
                {
                    sign = rsa.SignHash(hash, CryptoConfig.MapNameToOID(HashName));
                }
                return CIPHER_SUCCESS;
            }
            catch (Exception)
            {
                return CIPHER_ERROR;
            }
        }

        /// <summary>
        /// True only when sign is the signature of hash by the private half of publicKey.
        /// </summary>
        public static bool VerifySign(byte[] publicKey, byte[] hash, byte[] sign)
        {
            try
            {
                using (var rsa = ImportKey(publicKey))
                {
                    return rsa.VerifyHash(hash, CryptoConfig.MapNameToOID(HashName), sign);
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static RSACryptoServiceProvider ImportKey(byte[] key)
        {
            if (key == null || key.Length == 0)
                throw new CryptographicException("Ключ не задано.");
            var rsa = new RSACryptoServiceProvider { PersistKeyInCsp = false };
            try
            {
                rsa.ImportCspBlob(key);
                return rsa;
            }
            catch
            {
                rsa.Dispose();
                throw;
            }
        }
    }
}
