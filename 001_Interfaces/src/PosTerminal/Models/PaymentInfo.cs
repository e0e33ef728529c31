/*
 * Stores terminal payment fields as strings in one dictionary keyed by property name, so the typed
 * properties and the generic Value and SetValue calls read and write the same entries. Keys come
 * from nameof, which keeps key and property name in step if a property is renamed. Reading any key
 * never set returns null instead of throwing. Every write strips NUL characters before storing.
 */
using System.Collections.Generic;

namespace Interfaces.PosTerminal.Models
{
    public class PaymentInfo
    {
        /// <summary>
        /// Shared backing store whose keys are case-sensitive property names such as "Amount";
        /// extra keys written through SetValue sit alongside them.
        /// </summary>
        private readonly Dictionary<string, string> _valuesDictionary = new Dictionary<string, string>();

        public string ResultCode
        {
            // The key is the literal "ResultCode"; every property below follows the same pattern
            // with its own name.
            get => Value(nameof(ResultCode));
            set => SetValue(nameof(ResultCode), value);
        }

        public string ResponseCode
        {
            get => Value(nameof(ResponseCode));
            set => SetValue(nameof(ResponseCode), value);
        }

        public string LastErrorCode
        {
            get => Value(nameof(LastErrorCode));
            set => SetValue(nameof(LastErrorCode), value);
        }

        public string ErrorDescription
        {
            get => Value(nameof(ErrorDescription));
            set => SetValue(nameof(ErrorDescription), value);
        }

        public string TransactionRrn
        {
            get => Value(nameof(TransactionRrn));
            set => SetValue(nameof(TransactionRrn), value);
        }

        public string CardHolderName
        {
            get => Value(nameof(CardHolderName));
            set => SetValue(nameof(CardHolderName), value);
        }

        public string CardNumber
        {
            get => Value(nameof(CardNumber));
            set => SetValue(nameof(CardNumber), value);
        }

        public string PosTerminalId
        {
            get => Value(nameof(PosTerminalId));
            set => SetValue(nameof(PosTerminalId), value);
        }

        public string PosMerchantId
        {
            get => Value(nameof(PosMerchantId));
            set => SetValue(nameof(PosMerchantId), value);
        }

        public string AuthCode
        {
            get => Value(nameof(AuthCode));
            set => SetValue(nameof(AuthCode), value);
        }

        public string ExpDate
        {
            get => Value(nameof(ExpDate));
            set => SetValue(nameof(ExpDate), value);
        }

        public string Amount
        {
            get => Value(nameof(Amount));
            set => SetValue(nameof(Amount), value);
        }

        public string IssuerName
        {
            get => Value(nameof(IssuerName));
            set => SetValue(nameof(IssuerName), value);
        }

        public string InvoiceNum
        {
            get => Value(nameof(InvoiceNum));
            set => SetValue(nameof(InvoiceNum), value);
        }

        public string CurrencyCode
        {
            get => Value(nameof(CurrencyCode));
            set => SetValue(nameof(CurrencyCode), value);
        }

        public string PosSerial
        {
            get => Value(nameof(PosSerial));
            set => SetValue(nameof(PosSerial), value);
        }

        public string LibVersion
        {
            get => Value(nameof(LibVersion));
            set => SetValue(nameof(LibVersion), value);
        }

        /// <summary>
        /// An unknown key yields null, so callers cannot tell an unset field from one explicitly
        /// set to null. A null key throws ArgumentNullException from the dictionary.
        /// </summary>
        public string Value(string key)
        {
            if (!_valuesDictionary.ContainsKey(key))
                return null;

            return _valuesDictionary[key];
        }

        /// <summary>
        /// Indexer assignment adds or overwrites, so the last write wins. Null stays null through
        /// ?., and "1234\0\0" is stored as "1234". A null key throws ArgumentNullException.
        /// </summary>
        public void SetValue(string key, string value)
        {
            _valuesDictionary[key] = value?.Replace("\0", string.Empty);
        }
    }
}
