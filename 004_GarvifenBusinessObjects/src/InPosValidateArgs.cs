namespace Garvifen.BusinessObjects
{
    /// <summary>
    /// What the POS terminal reported before confirming a card payment, sent to the server for
    /// validation (see OutPosValidateArgs).
    /// </summary>
    public class InPosValidateArgs
    {
        public long PayId { get; set; }
        public int ServiceId { get; set; }
        public int[] ServicesIds { get; set; }
        public string Pan { get; set; }
        public string CardHolderName { get; set; }
        public string CurrencyCode { get; set; }
        public string ExpDate { get; set; }
        public string Amount { get; set; }
        public string InvoiceNum { get; set; }
        public string IssuerName { get; set; }
        public string PosMerchantId { get; set; }
        public string PosSerial { get; set; }
        public string PosTerminalId { get; set; }
        public string ResponseCode { get; set; }
        public string ResultCode { get; set; }
        public string TransactionRrn { get; set; }
    }
}
