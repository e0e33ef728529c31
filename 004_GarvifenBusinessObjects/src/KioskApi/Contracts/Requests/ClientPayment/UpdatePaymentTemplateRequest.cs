/*
 * Update request for one template detail line, identified by detail and template ids, with
 * service, amount and data values.
 */
namespace Garvifen.BusinessObjects.KioskApi.Contracts.Requests.ClientPayment
{
    public class UpdatePaymentTemplateRequest
    {
        public int ClientTemplateDetailsId { get; set; }
        public int ClientTemplateId { get; set; }
        public int ServiceId { get; set; }
        public decimal Amount { get; set; }
        public string Data { get; set; }
    }
}
