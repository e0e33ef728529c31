/*
 * Declares the session contract a kiosk uses to deliver payments and payouts, open and close
 * cassettes, send cash balance snapshots, validate requisites, run the Ncp start, confirm and
 * status steps, fetch receipts, templates and service data, and drive service verification. Unlike
 * the other terminal contracts it has no callback contract, so the server cannot call back on this
 * channel. Several operations come in pairs: a plain form taking a business object and a Zip form
 * taking a byte array tagged with a DataArchiver attribute naming GZip.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.CashBalance;
using Garvifen.BusinessObjects.Enums;
using Garvifen.BusinessObjects.KioskApi;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.ClientPayment;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.ClientPaymentTemplate;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.PaymentTemplate;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Verification;
using Garvifen.BusinessObjects.KioskApi.Data.Receipt;
using Garvifen.BusinessObjects.KioskApi.DataArchiver;
using Garvifen.BusinessObjects.NonCashPayments;
using Garvifen.BusinessObjects.Payments;
using Garvifen.BusinessObjects.Payouts;
using Garvifen.BusinessObjects.Service;
using Garvifen.BusinessObjects.Verification;

namespace Garvifen.TerminalServer.PaymentsService
{
    /// <summary>
    /// Extending IDisposable does not expose Dispose to remote callers, because WCF only publishes
    /// methods marked OperationContract.
    /// </summary>
    [ServiceContract(Name = "PaymentsService", SessionMode = SessionMode.Required)]
    public interface IPaymentsService : IDisposable
    {

        [OperationContract(Name = "DeliveryPayment")]
        void DeliveryPayment(Payment payment);

        /// <summary>
        /// Byte-array counterpart of DeliveryPayment. The DataArchiver attribute is on the
        /// parameter, so it concerns the incoming data. DeliverPayoutZip pairs with DeliverPayout
        /// in the same way.
        /// </summary>
        [OperationContract(Name = "DeliveryPaymentZip")]
        void DeliveryPaymentZip([DataArchiver(DataArchiver.Archiver.GZip)] byte[] payment);

        [OperationContract(Name = "DeliverPayout")]
        void DeliverPayout(Payout payout);

        [OperationContract(Name = "DeliverPayoutZip")]
        void DeliverPayoutZip([DataArchiver(DataArchiver.Archiver.GZip)] byte[] payout);

        [OperationContract(Name = "OpenCassette")]
        void OpenCassette(Cassette cassette);

        [OperationContract(Name = "CloseCassette")]
        void CloseCassette(Cassette cassette);

        [OperationContract(Name = "SendCashBalanceSnapshot")]
        void SendCashBalanceSnapshot(CashBalanceSnapshot snapshot);

        [OperationContract(Name = "AddClientToPaymentByPhone")]
        void AddClientToPaymentByPhone(ClientByPhoneDto info);

        /// <summary>
        /// Only a Zip form of validation exists here. The input is a GZip-tagged byte array, while
        /// the result comes back as a plain OutValidateArgs object. The timeout default of 0
        /// applies to C# callers compiled against this interface.
        /// </summary>
        [OperationContract(Name = "ValidateExZip")]
        OutValidateArgs ValidateExZip([DataArchiver(DataArchiver.Archiver.GZip)] byte[] inValidateArgs, int timeout = 0);

        /// <summary>
        /// Here the DataArchiver attribute sits on the method rather than on a parameter, so it
        /// applies to the returned Payment and not to the long id.
        /// </summary>
        [OperationContract(Name = "GetPaymentZip")]
        [DataArchiver(DataArchiver.Archiver.GZip)]
        Payment GetPaymentZip(long payId);

        [OperationContract(Name = "GetServiceParameters")]
        ServiceParameters GetServiceParameters(int servId);

        /// <summary>
        /// Takes the batch header and its payments as two separate arguments and returns an int.
        /// </summary>
        [OperationContract(Name = "SavePaymentBatch")]
        int SavePaymentBatch(PaymentBatch paymentBatch, List<Payment> payments);

        [OperationContract(Name = "GetPaymentBatch")]
        PaymentsBatch GetPaymentBatch(int paymentBatchId);

        /// <summary>
        /// Each of the three Ncp operations takes and returns its own In/Out argument type, so each
        /// step can change its fields without touching the others.
        /// </summary>
        [OperationContract(Name = "StartNcp")]
        OutStartNcpArgs StartNcp(InStartNcpArgs inArgs);

        [OperationContract(Name = "ConfirmNcp")]
        OutConfirmNcpArgs ConfirmNcp(InConfirmNcpArgs inArgs);

        [OperationContract(Name = "CheckNcpStatus")]
        OutCheckNcpArgs CheckNcpStatus(InCheckNcpArgs inArgs);

        /// <summary>
        /// Has no arguments and no result; a call that completes only shows that the session still
        /// answers.
        /// </summary>
        [OperationContract(Name = "Ping")]
        void Ping();

        [OperationContract(Name = "GetBankNameByMfo")]
        string GetBankNameByMfo(string bankMfo);

        [OperationContract(Name = "GetPaymentTemplate")]
        PaymentTemplateInfo GetPaymentTemplate(long payId, string data);

        [OperationContract(Name = "GetPayerInfoByPhoneNumber")]
        PayerInfo GetPayerInfoByPhoneNumber(long payId, string phoneNumber);

        [OperationContract(Name = "GetServicesForTerminalPayment")]
        [DataArchiver(DataArchiver.Archiver.GZip)]
        List<ServiceForTerminalPayment> GetServicesForTerminalPayment();

        [OperationContract(Name = "SendPaymentNotification")]
        void SendPaymentNotification(PaymentNotification notification);

        [OperationContract(Name = "GetEncashmentCheck")]
        string GetEncashmentCheck(long cassetteId);


        /// <summary>
        /// Takes an array of payment ids, so receipts for several payments come back in one round
        /// trip. GetPaymentReceiptsByNcpId and GetPaymentsByNcpId do the same for arrays of Ncp
        /// ids.
        /// </summary>
        [OperationContract(Name = "GetPaymentReceipts")]
        List<PaymentReceipt> GetPaymentReceipts(long[] payIds);

        /// <summary>
        /// Despite the Zip in its name, neither the string argument nor the PaymentsResponse result
        /// carries a DataArchiver attribute.
        /// </summary>
        [OperationContract(Name = "GetPaymentsZip")]
        PaymentsResponse GetPaymentsZip(string transactionId);

        /// <summary>
        /// The verification operations wrap their results in KioskApiResult&lt;T&gt;. Request-side
        /// types such as VerificationFields are written fully qualified because no using directive
        /// imports the Requests.Verification namespace.
        /// </summary>
        [OperationContract(Name = "StartServiceVerification")]
        KioskApiResult<VerificationCheckDataResult> StartServiceVerification(ICollection<UserServiceVerification> clientServices);

        [OperationContract(Name = "GetFieldsToFill")]
        KioskApiResult<VerificationFieldsToFillResponse> GetFieldsToFill(long verificationId, int verificationTypeId, Garvifen.BusinessObjects.KioskApi.Contracts.Requests.Verification.VerificationFields fields);

        /// <summary>
        /// verificationId is nullable here and in VerificationLiveFields, but GetFieldsToFill
        /// requires one. Properties arrive as an IEnumerable here and as an ICollection in
        /// VerificationLiveFields.
        /// </summary>
        [OperationContract(Name = "VerificationValidateFields")]
        KioskApiResult<VerificationValidateFieldsResponse> VerificationValidateFields(long? verificationId, IEnumerable<Garvifen.BusinessObjects.GenericPageProperties.Properties.Property> properties, Garvifen.BusinessObjects.KioskApi.Contracts.Requests.Verification.VerificationFields fields);

        [OperationContract(Name = "VerificationLiveFields")]
        KioskApiResult<VerificationLiveFieldsResponse> VerificationLiveFields(long? verificationId, ICollection<Garvifen.BusinessObjects.GenericPageProperties.Properties.Property> properties, string key, string filter);

        [OperationContract(Name = "GetPaymentReceiptsByNcpId")]
        List<PaymentReceipt> GetPaymentReceiptsByNcpId(long[] ncpId);

        [OperationContract(Name = "GetPaymentsByNcpId")]
        List<Payment> GetPaymentsByNcpId(long[] ncpId);

        [OperationContract(Name = "GetCardNumberFromToken")]
        Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Card.CardData GetCardNumberFromToken(long payId, string token);

        [OperationContract(Name = "ValidateNcp")]
        OutValidateNcpArgs ValidateNcp(InValidateNcpArgs inArgs);
    }
}
