namespace Garvifen.BusinessObjects.RefundPaymentData
{
    public class RefundSmsConfirmRequest
    {
        public long PayId { get; set; }
        public string PhoneNumber { get; set; }
        /// <summary>
        /// All three values are sent as given; nothing here checks them.
        /// </summary>
        public string WelvitoCode { get; set; }
    }
}
