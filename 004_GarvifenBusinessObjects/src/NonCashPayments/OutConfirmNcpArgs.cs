namespace Garvifen.BusinessObjects.NonCashPayments
{
    /// <summary>
    /// Server answer to ConfirmNcp.
    /// </summary>
    public class OutConfirmNcpArgs
    {
        public bool Result { get; set; }
        public string ClientDisplayMessage { get; set; }
    }
}
