/*
 * Payment status response: a status string and whether the payment was found.
 */
namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.ClientPayment
{
    public class ClientPaymentStatusResponse : BaseApiResponse
    {
        public string Status { get; set; }
        public bool Found { get; set; }
    }
}
