using System;

namespace Garvifen.BusinessObjects.Bills
{
    /// <summary>
    /// A bill returned to the client (BILL_RETURN_HISTORY row).
    /// </summary>
    public class ReturnBillToHistory
    {
        public long BillReturnId { get; set; }

        public decimal? Denomination { get; set; }

        public DateTime ReturnedAt { get; set; }

        public long CassId { get; set; }

        public long? PayId { get; set; }

        public DateTime? TimeSent { get; set; }
    }
}
