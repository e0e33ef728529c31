/*
 * API response that wraps client data with the response code.
 */
namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Client
{
    using Data;

    public class ClientResponse : BaseApiResponse
    {
        public ClientData ClientData { get; set; }
    }
}
