namespace Garvifen.BusinessObjects.RefundPaymentData
{
    public class RefundedPayment
    {
        public long PayId { get; set; }
        /// <summary>
        /// May be null unless set.
        /// </summary>
        public string Receipt { get; set; }
    }
}
