/*
 * API response that returns one client payment template with the response code.
 */
using Garvifen.BusinessObjects.Client;

namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.ClientPaymentTemplate
{
    public class GetPaymentTemplateResponse : BaseApiResponse
    {
        public ClientTemplate ClientTemplate { get;       set; }
    }
}
