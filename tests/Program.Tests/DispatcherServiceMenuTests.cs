using System;
using System.Collections.Generic;
using Garvifen.BusinessObjects;
using Garvifen.Terminal.Modules;
using Garvifen.TerminalServer.PaymentsService;
using Interfaces;
using Interfaces.DB;
using Interfaces.Modules;
using PaymentsSender.Senders;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The service menu's encashment: a removed cassette that the server did not hear of is sent
    /// again by the encashment sender, on the terminal database.
    /// </summary>
    [Collection("DependencyManager")]
    public sealed class DispatcherServiceMenuTests : IDisposable
    {
        private const int TerminalId = 5150;

        private readonly TestTerminal _terminal = new TestTerminal(TerminalId);
        private readonly TerminalDbLayer _db;

        public DispatcherServiceMenuTests()
        {
            _db = _terminal.Open();
        }

        public void Dispose()
        {
            _terminal.Dispose();
        }

        [Fact]
        public void A_removed_cassette_is_sent_to_the_server_once_and_a_failed_send_keeps_it_for_later()
        {
            // The cassette is opened for this terminal; its id is what the sender must report.
            var cassetteId = _db.OpenCassette(1000, TerminalId);
            // 7 is who removed it; the pending item below carries it as RemovedBy.
            _db.CloseCassette(7, DateTime.Now);
            var sender = new EncashmentSender(_db, Fake.Of<IConnectionManager>());

            var closed = new List<long>();
            var failing = Fake.Of<IPaymentsService>(("CloseCassette", a => throw new InvalidOperationException("no connection")));
            var server = Fake.Of<IPaymentsService>(("CloseCassette", a => { closed.Add(((Cassette)a[0]).CassetteID); return null; }));

            // An empty set skips nothing.
            var pending = sender.GetItemToSend(new HashSet<long>());
            Assert.Equal(cassetteId, pending.CassetteID);
            Assert.Equal(7, pending.RemovedBy);

            Assert.False(sender.SendItem(pending, failing));
            // Ids in the set are skipped, so a cassette being sent is not picked twice.
            Assert.Null(sender.GetItemToSend(new HashSet<long> { cassetteId }));
            // A failed send leaves the cassette pending for the next pass.
            Assert.Equal(cassetteId, sender.GetItemToSend(new HashSet<long>()).CassetteID);

            Assert.True(sender.SendItem(sender.GetItemToSend(new HashSet<long>()), server));
            Assert.Equal(new[] { cassetteId }, closed);
            // After the server takes it, nothing is pending: a cassette is sent once.
            Assert.Null(sender.GetItemToSend(new HashSet<long>()));
        }
    }
}
