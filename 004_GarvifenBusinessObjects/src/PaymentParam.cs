using System;

namespace Garvifen.BusinessObjects
{
    /// <summary>
    /// Параметр платежа (строка таблицы PAYMENTS_PARAMS).
    /// </summary>
    [Serializable]
    public class PaymentParam
    {
        public PaymentParam()
        {
        }

        /// <summary>
        /// PayId ties the parameter to its payment; the name and value are stored as given and not
        /// checked.
        /// </summary>
        public PaymentParam(long payId, string paramName, string paramValue)
        {
            PayId = payId;
            ParamName = paramName;
            ParamValue = paramValue;
        }

        public long PayId { get; set; }

        public string ParamName { get; set; }

        public string ParamValue { get; set; }
    }
}
