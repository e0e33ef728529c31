/*
 * Names the string keys used for payment variables, such as account, card, IBAN, payer and
 * recipient details. They are constants, so callers keep the text they were compiled with until
 * rebuilt.
 */
namespace Garvifen.BusinessObjects
{
    public class PaymentVariablesKeys
    {
        public const string CreditAccountNumber = "credit_account_number";
        public const string TranDest = "tran_dest";
        public const string PayerName = "payer_name";
        public const string TelNumber = "tel_number";
        public const string PayerOkpo = "payer_okpo";
        public const string DestName = "dest_name";
        public const string AccNumber = "acc_number";
        public const string CardNumber = "card_number";
        public const string CreditMfo = "credit_mfo";
        public const string DestOkpo = "dest_okpo";
        public const string RecipientInn = "recipient_inn";
        public const string IBAN = "iban";
        public const string PAN = "pan";
        /// <summary>
        /// Casing is not uniform: most keys are snake_case, while orderId and subProviderId are
        /// camelCase and ResultCode is PascalCase. Case-sensitive lookups must use the exact text.
        /// </summary>
        public const string OrderId = "orderId";
        public const string Rrn = "rrn";
        public const string SubProviderId = "subProviderId";
        public const string DestFio = "dest_fio";
        public const string PayerAddress = "payer_address";
        public const string DateOfBirth = "date_of_birth";
        public const string ResultCode = "ResultCode";
        public const string PayerInn = "payer_inn";
    }
}
