/*
 * Names one payment template by id, with an IsMultiple flag.
 */
namespace Garvifen.BusinessObjects.KioskApi.Contracts.Requests.ClientPayment
{
    public class PaymentTemplateIdRequest
    {
        public int PaymentTemplateId { get; set; }
        public bool IsMultiple { get; set; }
    }
}
