using Garvifen.BusinessObjects.Archiver;
using Garvifen.BusinessObjects.Payments;
using Garvifen.TerminalServer.PaymentsService;
using Interfaces.DB;
using Interfaces.Modules;

namespace PaymentsSender.Senders
{
    /// <summary>
    /// Sends the stored non-cash payments (every payment method other than cash).
    /// </summary>
    public class NonCashPaymentSender : ConcreteSender<Payment>
    {
        private readonly IDBPaymentContext _paymentContext;

        public NonCashPaymentSender(IDBPaymentContext paymentContext, IConnectionManager connectionManager)
            : base(connectionManager)
        {
            _paymentContext = paymentContext;
        }

        public override Payment GetItemToSend(long id) => _paymentContext.NcpToSend(id);

        public override Payment GetNextItemToSend(string[] failedIds) => _paymentContext.NcpToSend(failedIds);

        public override long GetId(Payment item) => item.PayID;

        protected override void Deliver(Payment item, IPaymentsService service) => service.DeliveryPaymentZip(ArchiverSerializer.ArchiveObject(item));

        protected override void MarkAsSent(Payment item) => _paymentContext.MarkPaymentAsSent(item.PayID);
    }
}
