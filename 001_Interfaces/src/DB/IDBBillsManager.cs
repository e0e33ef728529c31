using System;
using System.Collections.Generic;
using Garvifen.BusinessObjects.Bills;

namespace Interfaces.DB
{
    /// <summary>
    /// Bill acceptor data: accepted denominations, routing, and returned bills that stay listed
    /// until they are marked sent.
    /// </summary>
    public interface IDBBillsManager
    {
        System.Collections.Generic.List<int> GetAcceptedBills();

        void DeleteReturnBillToHistory(DateTime dateTime);

        Dictionary<int, bool> GetBanknoteRouting();

        List<ReturnBillToHistory> GetReturnBillToHistoryToSend();

        void MarkReturnBillAsSent(long returnBillId);

        /// <summary>
        /// Batch form of the call above; it takes many return bill ids at once.
        /// </summary>
        void MarkReturnBillAsSent(IEnumerable<long> returnBillId);

        int UpdateBillAcceptInfos(List<BillAcceptInfo> infos);

        void AddReturnBillToHistory(long cassId, long? payId, int? denom, DateTime? returnedAt = null);

        event EventHandler BillAcceptInfosUtpdated;

        bool CanAcceptBill(decimal denomination);
    }
}
