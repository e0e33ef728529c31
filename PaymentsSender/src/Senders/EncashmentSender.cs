using System.Collections.Generic;
using System.Linq;
using Garvifen.BusinessObjects;
using Garvifen.TerminalServer.PaymentsService;
using Interfaces.DB;
using Interfaces.Modules;

namespace PaymentsSender.Senders
{
    /// <summary>
    /// Sends the removed cassettes (full or partial encashments) that were not reported to the
    /// server when they were closed.
    /// </summary>
    public class EncashmentSender : ConcreteSender<Cassette>
    {
        private readonly IDBCassetteManager _cassetteManager;

        public EncashmentSender(IDBCassetteManager cassetteManager, IConnectionManager connectionManager)
            : base(connectionManager)
        {
            _cassetteManager = cassetteManager;
        }

        public override Cassette GetItemToSend(long id)
        {
            var cassette = _cassetteManager.RemovedCassette;
            return cassette != null && cassette.CassetteID == id ? cassette : null;
        }

        /// <summary>
        /// The oldest unreported removed cassette, unless its id is among the failed ones.
        /// </summary>
        public Cassette GetItemToSend(HashSet<long> failedIds)
        {
            var cassette = _cassetteManager.RemovedCassette;
            return cassette == null || failedIds.Contains(cassette.CassetteID) ? null : cassette;
        }

        public override Cassette GetNextItemToSend(string[] failedIds) =>
            GetItemToSend(new HashSet<long>((failedIds ?? new string[0]).Select(long.Parse)));

        public override long GetId(Cassette item) => item.CassetteID;

        protected override void Deliver(Cassette item, IPaymentsService service) => service.CloseCassette(item);

        protected override void MarkAsSent(Cassette item) => _cassetteManager.MarkCassetteRemovedAsSent(item.CassetteID);
    }
}
