namespace Garvifen.BusinessObjects
{
    /// <summary>
    /// A request to the payment system (UPS) about a bill stacked for a payment.
    /// </summary>
    public class UPSRequest
    {
        public bool GetTrTurnover { get; set; }

        public decimal? TrTurnover { get; set; }

        public int PayId { get; set; }
    }
}
