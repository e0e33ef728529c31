/*
 * Request body that names one payment by its long id.
 */
namespace Garvifen.BusinessObjects.KioskApi.Contracts.Requests.ClientPayment
{
    public class PaymentIdRequest
    {
        public long PaymentId { get; set; }
    }
}
