namespace Garvifen.BusinessObjects.NonCashPayments
{
    public class OutCheckNcpArgs
    {
        /// <summary>
        /// The non-cash payment went through.
        /// </summary>
        public bool NcpStatus { get; set; }
    }
}
