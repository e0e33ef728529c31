using System;

namespace Garvifen.BusinessObjects
{
    /// <summary>
    /// Bills of one denomination moved between validator boxes (BILL_MOVE_HISTORY row).
    /// </summary>
    public class BillMoveHistory
    {
        public long PayoutBillsMoveHistoryId { get; set; }

        public long CassId { get; set; }

        public decimal Denomination { get; set; }

        public int Count { get; set; }

        public long? LastPartialEncashmentId { get; set; }

        public int MoveTypeId { get; set; }

        public DateTime UpdatedAt { get; set; }
    }
}
