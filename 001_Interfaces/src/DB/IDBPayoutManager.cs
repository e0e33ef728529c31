using Garvifen.BusinessObjects.Payouts;
using Garvifen.BusinessObjects;
using Interfaces.ClientService;
using System.Collections.Generic;
using System.Data.SQLite;

namespace Interfaces.DB
{
    public interface IDBPayoutManager
    {
        int CloseAllPayouts();

        void MarkPayoutAsSent(long payoutId);

        /// <summary>
        /// One overload takes an array of failed payout ids, the other a single payout id.
        /// </summary>
        Payout PayoutToSend(string[] failedPayoutsId);

        Payout PayoutToSend(long payoutId);

        void AddBillToMoveHistory(decimal denom, int count, BillMoveType billMoveType = BillMoveType.FromUser);

        /// <summary>
        /// As in AddPaymentBill, the transaction comes first with no default, and a transaction is
        /// returned.
        /// </summary>
        SQLiteTransaction AddPayoutBill(SQLiteTransaction transaction, long payoutId, decimal denomination, BillType billType);

        /// <summary>
        /// Here the transaction is optional and defaults to null.
        /// </summary>
        void AddPayoutPproperties(long payoutId, Dictionary<string, string> paramDict, SQLiteTransaction transaction = null);

        void ChangePayout(long payoutId, int? statusCodeId, decimal payoutAmount, decimal dispensedAmount, int? ncpId);

        void ClosePayout(long payoutId, int? statusCodeId = null, SQLiteTransaction transaction = null);

        /// <summary>
        /// denomination is required, and billType defaults to Banknote.
        /// </summary>
        bool MarkBanknoteAsMovedToStacker(decimal denomination, BillType billType = BillType.Banknote);

        void MarkLastBanknoteAsStoredInPayout();

        SQLiteTransaction OpenPayout(IClientService service, SQLiteTransaction transaction = null);

        void SetOpenTime(long payoutId);
    }
}
