namespace Garvifen.BusinessObjects.RefundPaymentData
{
    public class RefundPaymentsRequest
    {
        public long PayId { get; set; }
        /// <summary>
        /// Sent as given; no format is checked here.
        /// </summary>
        public string PhoneNumber { get; set; }
    }
}
