/*
 * Payment signing: generates new keys, optionally from a given X509 certificate, signs a payment
 * into a string, sends or clears the key, and checks the certificate.
 */
using System.Security.Cryptography.X509Certificates;
using Garvifen.BusinessObjects.Payments;

namespace Interfaces.Certificates
{
    public interface ICertificateManager : IServiceChecker
    {
        void GenerateNewKeys(X509Certificate2 certificate = null, bool throwException = false);
        string SignPayment(Payment payment);
        bool SendPaymentSignKey();
        bool SafeSendPaymentSignKey();
        void ClearSignKeys();
        bool CheckPaymentSignCertificate();
    }
}
