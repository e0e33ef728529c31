using System;
using System.Collections.Generic;
using System.Linq;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.CashBalance;
using Garvifen.Terminal.Modules;
using Interfaces;
using Interfaces.DB;
using Interfaces.Modules;
using Interfaces.PaymentReceiver;
using log4net;
using Utilities;

namespace PaymentModules.CashSnapshot
{
    /// <summary>
    /// Snapshots of the cash in the terminal: the stacker sum of the open cassette from the
    /// database and, for a payout validator, the notes it reports. A snapshot equal to the last one
    /// is stored only when forced. Stored snapshots are sent to the server and marked sent; one
    /// that fails stays for the next send.
    /// </summary>
    internal class CashSnapshotManager : ICashSnapshotManager
    {
        private static readonly ILog Logger = LogManager.GetLogger("CashSnapshotManager");
        private readonly object _sync = new object();

        private IDBPaymentContext PaymentContext => DependencyManager.Resolve<IDBPaymentContext>();
        private IDBCashSnapshotManager SnapshotStore => DependencyManager.Resolve<IDBCashSnapshotManager>();
        private IConnectionManager ConnectionManager => DependencyManager.Resolve<IConnectionManager>();
        private IPaymentsReceiver PaymentsReceiver => DependencyManager.Resolve<IPaymentsReceiver>();

        public void SendCashBalanceSnapshot(bool force)
        {
            try
            {
                var cassetteId = PaymentContext.LastOpenCassetteId;
                // 0 means no open cassette. Nothing is stored then and nothing is sent, not even
                // earlier unsent snapshots.
                if (cassetteId == 0)
                    return;

                var stacker = PaymentContext.GetCassetteBillsInfo(cassetteId, false);
                var snapshot = new CashBalanceSnapshot
                {
                    KioskId = Certificates.TerminalID,
                    CassetteID = cassetteId,
                    DBStackerAmount = stacker.Sum(x => x.Denomination * x.BillsCount),
                    TimeStamp = DateTime.UtcNow
                };

                // Without a payout validator, the payout amount and denominations stay unset on
                // the snapshot.
                var validator = PaymentsReceiver?.Validator;
                if (validator != null && validator.IsPayout)
                {
                    var sum = PaymentsReceiver.GetPayoutAvailableBills(out Dictionary<int, int> denominations);
                    snapshot.PayoutValidatorAmount = sum;
                    snapshot.PayoutValidatorDenominations = denominations?
                        .Select(x => new DenominatonSnapshot { Denomination = x.Key, Quantity = x.Value }).ToList();
                }

                // The lock keeps storing from interleaving with SendSnatshots reading and marking
                // the same store.
                lock (_sync)
                {
                    if (force)
                        SnapshotStore.AddCashBalanceSnapshot(snapshot);
                    else
                        SnapshotStore.AddCashBalanceSnapshotIfNotExists(snapshot);
                }
            }
            catch (Exception e)
            {
                Logger.Error("Знімок балансу не збережено: " + e.Message, e);
                // A failure before storing skips the send as well.
                return;
            }

            SendSnatshots(force);
        }

        public void SendSnatshots(bool force)
        {
            lock (_sync)
            {
                try
                {
                    var snapshots = SnapshotStore.GetCashBalanceSnapshotsToSend() ?? new List<CashBalanceSnapshot>();
                    // force sends without checking IsConnected.
                    if (!snapshots.Any() || (!force && !ConnectionManager.IsConnected))
                        return;

                    using (var service = ConnectionManager.PaymentsService)
                    {
                        foreach (var snapshot in snapshots)
                        {
                            service.SendCashBalanceSnapshot(snapshot);
                            // Each snapshot is marked only after its own send succeeds. An
                            // exception stops the loop, leaving this one and the later ones for
                            // the next call.
                            SnapshotStore.MarkCashBalanceSnapshotAsSent(snapshot.Id);
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Error("Знімки балансу не відправлено: " + e.Message, e);
                }
            }
        }

        public void SetPayoutInfo(Cassette cassette)
        {
            if (cassette == null)
                return;
            cassette.PayoutInfo = SnapshotStore.GetLastPayoutInfo(cassette.CassetteID);
        }
    }
}
