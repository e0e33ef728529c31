/*
 * Request to create a named payment template made of detail lines, each a service id, an amount
 * and a data string.
 */
using System.Collections.Generic;

namespace Garvifen.BusinessObjects.KioskApi.Contracts.Requests.ClientPayment
{
    public class PaymentTemplateDetails
    {
        public int ServiceId { get; set; }
        public decimal Amount { get; set; }
        public string Data { get; set; }
    }

    public class CreatePaymentTemplateRequest
    {
        public string Name { get; set; }
        /// <summary>
        /// Empty list by default, so it is not null unless a caller sets null.
        /// </summary>
        public IEnumerable<PaymentTemplateDetails> PaymentDetails { get; set; } = new List<PaymentTemplateDetails>();
    }
}
