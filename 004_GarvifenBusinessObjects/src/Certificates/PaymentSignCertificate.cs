using System;

namespace Garvifen.BusinessObjects.Certificates
{
    /// <summary>
    /// The key pair that signs payments (CERTIFICATES row); the private key is decrypted.
    /// </summary>
    public class PaymentSignCertificate
    {
        public int CertificateId { get; set; }

        public byte CertificateType { get; set; }

        public string PrivateKey { get; set; }

        public string PublicKey { get; set; }

        public string SerialNum { get; set; }

        public DateTime TimeCreated { get; set; }

        public DateTime? TimeSent { get; set; }

        public byte[] PrivateKeyBytes => PrivateKey == null ? null : Convert.FromBase64String(PrivateKey);

        public byte[] PublicKeyBytes => PublicKey == null ? null : Convert.FromBase64String(PublicKey);
    }
}
