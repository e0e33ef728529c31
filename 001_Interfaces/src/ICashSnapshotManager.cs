using Garvifen.BusinessObjects;

namespace Interfaces
{
    /// <summary>
    /// Snapshots of the cash in the terminal (cassette and payout module) sent to the server.
    /// </summary>
    public interface ICashSnapshotManager
    {
        /// <summary>
        /// Takes a snapshot of the current cash balance and sends it; force sends it even when
        /// nothing changed since the last one.
        /// </summary>
        void SendCashBalanceSnapshot(bool force);

        /// <summary>
        /// Sends the snapshots stored and not sent yet; force sends them even when sending was
        /// put off.
        /// </summary>
        void SendSnatshots(bool force);

        /// <summary>
        /// Records the closed cassette (who removed it, when, partial or not, its bill moves) for
        /// the next snapshot.
        /// </summary>
        void SetPayoutInfo(Cassette cassette);
    }
}
