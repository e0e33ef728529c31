/*
 * Error response: the response code plus a message text.
 */
namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Client
{
    public class ErrorResponse : BaseApiResponse
    {
        public string Message { get; set; }
    }
}
