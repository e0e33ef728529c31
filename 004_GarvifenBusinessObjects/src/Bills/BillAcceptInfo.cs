namespace Garvifen.BusinessObjects.Bills
{
    /// <summary>
    /// Whether a denomination is accepted and whether it goes to the payout box (BILL_ACCEPT_INFO row).
    /// </summary>
    public class BillAcceptInfo
    {
        public decimal Denomination { get; set; }

        public bool Allowed { get; set; }

        public bool SaveInPayout { get; set; }
    }
}
