namespace Garvifen.BusinessObjects.Payouts
{
    /// <summary>
    /// A bill given out in a payout (BILLS row).
    /// </summary>
    public class PayoutBillInfo
    {
        public long BillId { get; set; }

        public long PayoutID { get; set; }

        public long CassId { get; set; }

        public decimal Denomination { get; set; }

        public int BillsCount { get; set; }
    }
}
