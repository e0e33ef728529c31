/*
 * Declares the duplex session contract for certificate work: producing certificates for a kiosk
 * and sending a payment signing key. Both generation methods return a byte array and carry a
 * DataArchiver attribute naming Zip. The server can call back through ITerminalServiceCallback.
 */
using System;
using System.ServiceModel;
using Garvifen.BusinessObjects.Certificates;
using Garvifen.BusinessObjects.KioskApi.DataArchiver;

namespace Garvifen.TerminalServer.TerminalService
{
    [ServiceContract(Name = "TerminalService", SessionMode = SessionMode.Required,
        CallbackContract = typeof(ITerminalServiceCallback))]
    public interface ITerminalService : IDisposable
    {

        /// <summary>
        /// Takes a kiosk id and serial directly, whereas GenerateCertificate takes a
        /// CertificateGenerationArgs object.
        /// </summary>
        [OperationContract(Name = "GenerateNewCertificate")]
        [DataArchiver(DataArchiver.Archiver.Zip)]
        byte[] GenerateNewCertificate(int kioskId, string certSerial);

        [OperationContract(Name = "GenerateCertificate")]
        [DataArchiver(DataArchiver.Archiver.Zip)]
        byte[] GenerateCertificate(CertificateGenerationArgs args);

        [OperationContract(Name = "SendPaymentSignKey")]
        void SendPaymentSignKey(PaymentSignCertificateArgs args);
    }
}
