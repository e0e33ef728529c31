using Garvifen.BusinessObjects.Archiver;
using Garvifen.BusinessObjects.Payments;
using Garvifen.TerminalServer.PaymentsService;
using Interfaces.DB;
using Interfaces.Modules;

namespace PaymentsSender.Senders
{
    /// <summary>
    /// Sends stored payments of one kind (cash or non-cash): the subclass reads the next one to send,
    /// delivery and marking as sent are the same for both.
    /// </summary>
    public abstract class PaymentSender : ConcreteSender<Payment>
    {
        protected PaymentSender(IDBPaymentContext paymentContext, IConnectionManager connectionManager)
            : base(connectionManager)
        {
            PaymentContext = paymentContext;
        }

        protected IDBPaymentContext PaymentContext { get; }

        public override long GetId(Payment item) => item.PayID;

        protected override void Deliver(Payment item, IPaymentsService service) => service.DeliveryPaymentZip(ArchiverSerializer.ArchiveObject(item));

        protected override void MarkAsSent(Payment item) => PaymentContext.MarkPaymentAsSent(item.PayID);
    }
}
