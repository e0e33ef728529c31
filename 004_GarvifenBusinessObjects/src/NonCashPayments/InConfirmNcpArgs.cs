namespace Garvifen.BusinessObjects.NonCashPayments
{
    public class InConfirmNcpArgs
    {
        public int NcpId { get; set; }
        public long PayoutId { get; set; }

        /// <summary>The confirmation code the client received by SMS.</summary>
        public string SmsCode { get; set; }
    }
}
