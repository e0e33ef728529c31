using System;

namespace Garvifen.BusinessObjects.Certificates
{
    /// <summary>
    /// Public part of the terminal's payment-signing key, sent to the server.
    /// </summary>
    public class PaymentSignCertificateArgs
    {
        public int KioskId { get; set; }
        public byte CertificateType { get; set; }
        public string PublicKey { get; set; }
        public DateTime TimeCreated { get; set; }
        public string SerialNum { get; set; }
    }
}
