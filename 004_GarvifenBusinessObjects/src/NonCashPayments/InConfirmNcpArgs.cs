namespace Garvifen.BusinessObjects.NonCashPayments
{
    public class InConfirmNcpArgs
    {
        public int NcpId { get; set; }
        public long PayoutId { get; set; }
    }
}
