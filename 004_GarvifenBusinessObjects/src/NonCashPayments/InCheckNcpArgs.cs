namespace Garvifen.BusinessObjects.NonCashPayments
{
    public class InCheckNcpArgs
    {
        public long PayId { get; set; }
        /// <summary>
        /// NcpId is nullable, so a check may carry only PayId.
        /// </summary>
        public int? NcpId { get; set; }
    }
}
