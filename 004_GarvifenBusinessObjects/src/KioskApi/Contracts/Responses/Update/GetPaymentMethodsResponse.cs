/*
 * Payment methods response: an optional PosPayMethodId and a list of PaymentMethodType entries.
 */
using System.Collections.Generic;

namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Update
{
    /// <summary>
    /// Pairs a pay method id with its type id and whether the method is verified.
    /// </summary>
    public class PaymentMethodType
    {
        public int PayMethodId { get; set; }
        public int PayMethodTypeId { get; set; }
        public bool IsPaymentMethodVerified { get; set; }
    }

    public class GetPaymentMethodsResponse: BaseApiResponse
    {
        public int? PosPayMethodId { get; set; }
        public IList<PaymentMethodType> PaymentMethodTypes { get; set; }
    }
}
