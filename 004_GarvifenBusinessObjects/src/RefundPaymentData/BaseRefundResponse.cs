namespace Garvifen.BusinessObjects.RefundPaymentData
{
    /// <summary>
    /// Common part of the server's answers to a refund request.
    /// </summary>
    public class BaseRefundResponse
    {
        public bool Result { get; set; }

        /// <summary>Error for the log.</summary>
        public string Error { get; set; }

        /// <summary>Text shown to the client.</summary>
        public string ErrorMessage { get; set; }

        /// <summary>True when the refund dialog must end after the message.</summary>
        public bool? NeedEndRefund { get; set; }
    }
}
