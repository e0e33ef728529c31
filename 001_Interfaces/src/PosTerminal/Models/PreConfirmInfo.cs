/*
 * Plain settable bag of card transaction and terminal details. Every field, including Amount and
 * ExpDate, is kept as a string, so this type does no parsing or validation.
 */
namespace Interfaces.PosTerminal.Models
{
    public class PreConfirmInfo
    {
        public string Pan { get; set; }
        public string CardHolderName { get; set; }
        public string TransactionRrn { get; set; }
        public string Amount { get; set; }
        public string CurrencyCode { get; set; }
        public string ExpDate { get; set; }
        public string InvoiceNum { get; set; }

        public string IssuerName { get; set; }

        //информация по терминалу
        public string PosTerminalId { get; set; }
        public string PosMerchantId { get; set; }
        public string ResponseCode { get; set; }
        public string ResultCode { get; set; }

        //serial терминала
        public string PosSerial { get; set; }
    }
}
