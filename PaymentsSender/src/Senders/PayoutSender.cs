using Garvifen.BusinessObjects.Archiver;
using Garvifen.BusinessObjects.Payouts;
using Garvifen.TerminalServer.PaymentsService;
using Interfaces.DB;
using Interfaces.Modules;

namespace PaymentsSender.Senders
{
    /// <summary>
    /// Sends the stored payouts (money given out by the validator).
    /// </summary>
    public class PayoutSender : ConcreteSender<Payout>
    {
        private readonly IDBPayoutManager _payoutManager;

        public PayoutSender(IDBPayoutManager payoutManager, IConnectionManager connectionManager)
            : base(connectionManager)
        {
            _payoutManager = payoutManager;
        }

        public override Payout GetItemToSend(long id) => _payoutManager.PayoutToSend(id);

        public override Payout GetNextItemToSend(string[] failedIds) => _payoutManager.PayoutToSend(failedIds);

        public override long GetId(Payout item) => item.PayoutId;

        protected override void Deliver(Payout item, IPaymentsService service) => service.DeliverPayoutZip(ArchiverSerializer.ArchiveObject(item));

        protected override void MarkAsSent(Payout item) => _payoutManager.MarkPayoutAsSent(item.PayoutId);
    }
}
