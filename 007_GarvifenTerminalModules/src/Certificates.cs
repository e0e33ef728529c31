using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Garvifen.Terminal.Modules
{
    /// <summary>
    /// The terminal certificate: a certificate in the "My" store (current user first, then local
    /// machine) whose subject CN is the terminal id. With several, the newest one counts. Texts the
    /// terminal keeps secret are AES-encrypted with a key that only this certificate's private key
    /// yields.
    /// </summary>
    public static class Certificates
    {
        private const string KeyDerivationText = "Garvifen.Terminal.Modules.Certificates";

        public static event EventHandler<Events.TerminalCertificateChangedEventArgs> TerminalCertificateChanged;

        public static X509Certificate2 Current => GetTerminalCertificate();

        public static bool HasCertificate => GetTerminalCertificate() != null;

        /// <summary>
        /// Id of the terminal from its certificate; 0 when there is none.
        /// </summary>
        public static int TerminalID => GetTerminalID(GetTerminalCertificate());

        /// <summary>
        /// The terminal certificate, or null when none is installed.
        /// </summary>
        public static X509Certificate2 GetTerminalCertificate()
        {
            foreach (var location in new[] { StoreLocation.CurrentUser, StoreLocation.LocalMachine })
            {
                var store = new X509Store(StoreName.My, location);
                try
                {
                    store.Open(OpenFlags.ReadOnly | OpenFlags.OpenExistingOnly);
                    var certificate = store.Certificates
                                           .Cast<X509Certificate2>()
                                           .Where(c => GetTerminalID(c) > 0)
                                           .OrderByDescending(c => c.NotBefore)
                                           .FirstOrDefault();
                    if (certificate != null)
                        return certificate;
                }
                catch (CryptographicException)
                {
                    // A store that does not exist holds no terminal certificate.
                }
                finally
                {
                    store.Close();
                }
            }

            return null;
        }

        /// <summary>
        /// The terminal id: the certificate's subject CN as a number; 0 for null or another CN.
        /// </summary>
        public static int GetTerminalID() => TerminalID;

        /// <summary>
        /// Adds the certificate that signed the program to the computer's trusted publishers, so
        /// its updates run without a prompt. An unsigned program leaves the store as it is.
        /// </summary>
        public static void CheckCodeSigningCertificate()
        {
            var path = System.Reflection.Assembly.GetEntryAssembly()?.Location;
            if (string.IsNullOrEmpty(path))
                return;

            X509Certificate2 signer;
            try
            {
                signer = new X509Certificate2(X509Certificate.CreateFromSignedFile(path));
            }
            catch (System.Security.Cryptography.CryptographicException)
            {
                return;
            }

            using (var store = new X509Store(StoreName.TrustedPublisher, StoreLocation.LocalMachine))
            {
                store.Open(OpenFlags.ReadWrite);
                if (store.Certificates.Find(X509FindType.FindByThumbprint, signer.Thumbprint, false).Count == 0)
                    store.Add(signer);
            }
        }

        public static int GetTerminalID(X509Certificate2 certificate)
        {
            if (certificate == null)
                return 0;

            int id;
            var name = certificate.GetNameInfo(X509NameType.SimpleName, false);
            return int.TryParse(name, out id) && id > 0 ? id : 0;
        }

        /// <summary>
        /// Puts a PFX (with its private key) into the current user's "My" store and announces the
        /// change.
        /// </summary>
        public static X509Certificate2 ImportFromPFX(byte[] pfx, string password)
        {
            var certificate = new X509Certificate2(pfx, password, X509KeyStorageFlags.PersistKeySet | X509KeyStorageFlags.Exportable);
            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            try
            {
                store.Open(OpenFlags.ReadWrite);
                store.Add(certificate);
            }
            finally
            {
                store.Close();
            }

            TerminalCertificateChanged?.Invoke(null, new Events.TerminalCertificateChangedEventArgs(certificate));
            return certificate;
        }

        /// <summary>
        /// Base64 of IV and AES-256 cipher text; certificate null means the terminal certificate.
        /// </summary>
        public static string EncryptAesBase64(string text, X509Certificate2 certificate)
        {
            if (text == null)
                return null;

            using (var aes = Aes.Create())
            {
                aes.Key = GetAesKey(certificate);
                aes.GenerateIV();
                using (var output = new MemoryStream())
                {
                    output.Write(aes.IV, 0, aes.IV.Length);
                    using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        var bytes = Encoding.UTF8.GetBytes(text);
                        crypto.Write(bytes, 0, bytes.Length);
                    }

                    return Convert.ToBase64String(output.ToArray());
                }
            }
        }

        /// <summary>
        /// Reverses EncryptAesBase64 with the same certificate; a wrong certificate throws
        /// CryptographicException.
        /// </summary>
        public static string DecryptAesBase64(string text, X509Certificate2 certificate)
        {
            if (text == null)
                return null;

            var data = Convert.FromBase64String(text);
            using (var aes = Aes.Create())
            {
                aes.Key = GetAesKey(certificate);
                var iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, iv, iv.Length);
                aes.IV = iv;
                using (var input = new MemoryStream(data, iv.Length, data.Length - iv.Length))
                using (var crypto = new CryptoStream(input, aes.CreateDecryptor(), CryptoStreamMode.Read))
                using (var reader = new StreamReader(crypto, Encoding.UTF8))
                    return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Serial number of a key: the hex SHA-1 of its public key bytes, the same for the same key.
        /// </summary>
        public static string GetSerialFromKey(byte[] publicKey)
        {
            using (var sha = SHA1.Create())
                return BitConverter.ToString(sha.ComputeHash(publicKey)).Replace("-", string.Empty);
        }

        /// <summary>
        /// SHA-256 of the certificate's PKCS#1 signature over a fixed text: stable for one key pair,
        /// and out of reach without the private key.
        /// </summary>
        private static byte[] GetAesKey(X509Certificate2 certificate)
        {
            certificate = certificate ?? GetTerminalCertificate();
            if (certificate == null)
                throw new InvalidOperationException("Сертификат терминала не найден.");

            using (var rsa = certificate.GetRSAPrivateKey())
            using (var sha = SHA256.Create())
            {
                if (rsa == null)
                    throw new InvalidOperationException("Сертификат терминала не содержит закрытого ключа RSA.");

                var signature = rsa.SignData(Encoding.UTF8.GetBytes(KeyDerivationText), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                return sha.ComputeHash(signature);
            }
        }
    }
}
