/*
 * API response carrying a single payment object along with the response code.
 */
using Garvifen.BusinessObjects.Payments;

namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.ClientPayment
{
    public class PaymentStatusResponse : BaseApiResponse
    {
        public Payment Payment { get; set; }
    }
}
