using System;

namespace Interfaces.DB
{
    /// <summary>
    /// Cash balance snapshots waiting to be sent, and the last payout info of a cassette.
    /// </summary>
    public interface IDBCashSnapshotManager
    {
        void DeleteCashBalanceSnapshots(DateTime dateTime);

        void AddCashBalanceSnapshot(Garvifen.BusinessObjects.CashBalance.CashBalanceSnapshot snapshot);

        void AddCashBalanceSnapshotIfNotExists(Garvifen.BusinessObjects.CashBalance.CashBalanceSnapshot snapshot);

        System.Collections.Generic.List<Garvifen.BusinessObjects.CashBalance.CashBalanceSnapshot> GetCashBalanceSnapshotsToSend();

        void MarkCashBalanceSnapshotAsSent(long snapshotId);

        Garvifen.BusinessObjects.Payouts.PayoutBillsInfo GetLastPayoutInfo(long cassetteId);
    }
}
