using System.Security.Cryptography;

namespace Garvifen.Terminal.Modules.CertificateSigningRequest
{
    /// <summary>A certificate signing request and the private key it was made with.</summary>
    public class CSR
    {
        public CSR(string csrPem, RSA privateKey)
        {
            CsrPem = csrPem;
            PrivateKey = privateKey;
        }

        /// <summary>The request in PEM ("-----BEGIN CERTIFICATE REQUEST-----").</summary>
        public string CsrPem { get; }

        public RSA PrivateKey { get; }
    }
}
