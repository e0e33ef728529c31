using Garvifen.BusinessObjects.Payments;
using Interfaces.DB;
using Interfaces.Modules;

namespace PaymentsSender.Senders
{
    /// <summary>
    /// Sends the stored cash payments.
    /// </summary>
    public class CashPaymentSender : PaymentSender
    {
        public CashPaymentSender(IDBPaymentContext paymentContext, IConnectionManager connectionManager)
            : base(paymentContext, connectionManager)
        {
        }

        public override Payment GetItemToSend(long id) => PaymentContext.CashPaymentToSend(id);

        public override Payment GetNextItemToSend(string[] failedIds) => PaymentContext.CashPaymentToSend(failedIds);
    }
}
