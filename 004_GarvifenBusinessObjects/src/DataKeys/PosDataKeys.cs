namespace Garvifen.BusinessObjects.DataKeys
{
    /// <summary>
    /// Keys of the values that a POS terminal hands back for a card payment (PaymentInfo.Value(key)),
    /// which are stored with the payment. OperationResult is written by the payment page itself.
    /// </summary>
    public static class PosDataKeys
    {
        public static readonly string[] PaymentInfoKeys =
        {
            "OperationResult",
            "ResultCode",
            "ResponseCode",
            "LastErrorCode",
            "ErrorDescription",
            "TransactionRrn",
            "CardHolderName",
            "CardNumber",
            "PosTerminalId",
            "PosMerchantId",
            "AuthCode",
            "ExpDate",
            "Amount",
            "IssuerName",
            "InvoiceNum",
            "CurrencyCode",
            "PosSerial",
            "LibVersion",
        };
    }
}
