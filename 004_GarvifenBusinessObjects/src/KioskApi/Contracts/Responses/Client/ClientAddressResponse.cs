/*
 * API response that wraps a client address with the response code.
 */
namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Client
{
    using Data;

    public class ClientAddressResponse : BaseApiResponse
    {
        public ClientAddress ClientAddress { get; set; }
    }
}
