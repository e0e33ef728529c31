/*
 * API response that wraps a client's passport data with the response code.
 */
namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Client
{
    using Data;

    public class ClientPassportResponse : BaseApiResponse
    {
        public ClientPassport ClientPassport { get; set; }
    }
}
