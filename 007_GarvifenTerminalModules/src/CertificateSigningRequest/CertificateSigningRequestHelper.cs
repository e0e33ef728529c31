using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Garvifen.Terminal.Modules.CertificateSigningRequest
{
    /// <summary>
    /// Makes the key pair and request for a new terminal certificate, and joins the certificate
    /// the server signs with that key.
    /// </summary>
    public static class CertificateSigningRequestHelper
    {
        /// <summary>A request for "CN=&lt;kioskId&gt;" with a new RSA key of keySize bits.</summary>
        public static CSR GenerateCSR(int kioskId, int keySize = 2048)
        {
            var key = new RSACng(keySize);
            var request = new CertificateRequest("CN=" + kioskId, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var der = request.CreateSigningRequest();
            var pem = new StringBuilder("-----BEGIN CERTIFICATE REQUEST-----\n");
            pem.Append(Convert.ToBase64String(der, Base64FormattingOptions.InsertLineBreaks).Replace("\r\n", "\n"));
            pem.Append("\n-----END CERTIFICATE REQUEST-----\n");
            return new CSR(pem.ToString(), key);
        }

        /// <summary>The signed certificate with the request's private key, as PFX under the password.</summary>
        public static byte[] AddPrivateKeyToCertificate(byte[] certificate, string password, CSR csr)
        {
            using (var signed = new X509Certificate2(certificate))
            using (var withKey = signed.CopyWithPrivateKey(csr.PrivateKey))
            {
                return withKey.Export(X509ContentType.Pfx, password);
            }
        }
    }
}
