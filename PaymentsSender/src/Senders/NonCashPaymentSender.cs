using Garvifen.BusinessObjects.Payments;
using Interfaces.DB;
using Interfaces.Modules;

namespace PaymentsSender.Senders
{
    /// <summary>
    /// Sends the stored non-cash payments (every payment method other than cash).
    /// </summary>
    public class NonCashPaymentSender : PaymentSender
    {
        public NonCashPaymentSender(IDBPaymentContext paymentContext, IConnectionManager connectionManager)
            : base(paymentContext, connectionManager)
        {
        }

        public override Payment GetItemToSend(long id) => PaymentContext.NcpToSend(id);

        public override Payment GetNextItemToSend(string[] failedIds) => PaymentContext.NcpToSend(failedIds);
    }
}
