using System;
using System.Collections.Generic;
using System.Data.SQLite;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Payments;
using Interfaces.ClientService;

namespace Interfaces.DB
{
    public interface IDBPaymentContext
    {
        Payment CashPaymentToSend(string[] failedPaymentsId);

        Payment CashPaymentToSend(long payId);

        Payment NcpToSend(string[] failedNcpsId);

        Payment NcpToSend(long payId);

        void ChangePayment(long payId, int? statusCodeId, decimal cashAmount, decimal payAmount, decimal commissionAmount);

        void ChangePaymentTime(long payId, DateTime openTime, DateTime closeTime);

        int CloseAllPayments();

        long CloseCassette(int userId, DateTime dateTime, bool isPartialEncashment = false);

        /// <summary>
        /// Every argument after payId is optional, so ClosePayment(payId) alone is a valid call.
        /// </summary>
        void ClosePayment(long payId, int? statusCodeId = null, string payDesc = null, DateTime? timeClose = null, SQLiteTransaction transaction = null, IClientService service = null);

        /// <summary>
        /// This overload takes the service and the transaction but no payId.
        /// </summary>
        void ClosePayment(IClientService service, SQLiteTransaction transaction);

        IList<BillMoveHistory> GetBillsMoveHistory();

        IList<BillMoveHistory> GetBillsMoveHistoryToSend();

        /// <summary>
        /// includePayoutBills is a nullable flag with a default of null, giving three states: true,
        /// false or not given.
        /// </summary>
        List<BillsInfo> GetCassetteBillsInfo(long cassetteId, bool? includePayoutBills = null);

        DateTime? GetCassetteRemovedTime(long cassetteId);

        IList<Payment> GetChildPayments(long parentPayId, bool withMainPayment = false);

        List<BillsInfo> GetLastCassetteBillsInfo(long cassetteId, bool? includePayoutBills = null);

        DateTime? GetLastPartialEncashmentTime(long cassetteId);

        Payment GetLastPayment();

        Payment GetPayment(long payId);

        List<Payment> GetPaymentsWithBrokenOpenTime();

        void InsertPaymentParam(long payId, String paramName, String paramValue);

        long LastCasetteId { get; }

        Cassette LastOpenCassette { get; }

        long LastOpenCassetteId { get; }

        Cassette LastRemovedCassette { get; }

        void MarkBillsMoveHistoryAsSend(IEnumerable<long> payoutBillsMoveHistoryIds);

        void MarkKioskLockAsSent(long kioskLoskId);

        void MarkPaymentAsSent(long payId);

        SQLiteTransaction OpenPayment(IClientService service, long? parentPayId = null, SQLiteTransaction transaction = null);

        void ToCarryOutPartialEncashment(int userId, DateTime dateTime);

        void UpdatePaymentProps(IClientService service, SQLiteTransaction transaction = null);

        /// <summary>
        /// The transaction comes first and has no default, unlike in OpenPayment and ClosePayment.
        /// A transaction is returned as well.
        /// </summary>
        SQLiteTransaction AddPaymentBill(SQLiteTransaction transaction, long payId, long? parentPayId, decimal denomination, decimal cashAmount, decimal payAmount, decimal commAmount, BillType billType, bool storedInPayout = false, int? unsuccessfulTries = null, bool fake = false);

        int CashPaymentCount { get; }

        void CreatePaymentNotification(PaymentNotification notification);

        long OpenCassette(int capacity, int kioskId);
    }
}
