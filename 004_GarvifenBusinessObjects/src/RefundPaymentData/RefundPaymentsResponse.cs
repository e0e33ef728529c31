namespace Garvifen.BusinessObjects.RefundPaymentData
{
    public class RefundPaymentsResponse : BaseRefundResponse
    {
        /// <summary>
        /// Adds the confirmation method to the shared refund response fields.
        /// </summary>
        public RefundConfirmWelvitoMehtod ConfirmMethod { get; set; }
    }
}
