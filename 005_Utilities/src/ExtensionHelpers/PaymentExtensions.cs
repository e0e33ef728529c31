using System.Collections.Generic;
using Garvifen.BusinessObjects.Payments;

namespace Utilities.ExtensionHelpers
{
    public static class PaymentExtensions
    {
        /// <summary>
        /// The payment's requisites: its Properties string read as name/value pairs.
        /// </summary>
        public static Dictionary<string, string> GetParameterDictionary(this Payment payment)
        {
            return payment.Properties.GetParameterDictionary();
        }
    }
}
