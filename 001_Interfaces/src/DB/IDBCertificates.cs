using System.Security.Cryptography.X509Certificates;
using Garvifen.BusinessObjects.Certificates;

namespace Interfaces.DB
{
    public interface IDBCertificates
    {
        /// <summary>
        /// Stores a payment-signing key pair; the private key is encrypted with certificate (null: the terminal certificate).
        /// </summary>
        void InsertSignCertificate(string privateKey, string publicKey, string serialNum, byte certType = 1, X509Certificate2 certificate = null);

        /// <summary>
        /// The newest payment-signing key pair, or null when there is none or the terminal has no certificate.
        /// </summary>
        PaymentSignCertificate GetPaymentSignCertificate(X509Certificate2 cert = null);

        void DeletePaymentSignCertificate(int paymentSignCertificateId);

        void DeleteAllPaymentSignCertificate();

        void MarkPaymentSignCertificateAsSent(int paymentSignCertificateId);
    }
}
