/*
 * Preset error response for a missing resource.
 */
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Client;

namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Default
{
    public class NotFoundApiErrorResponse : ErrorResponse
    {
        public NotFoundApiErrorResponse()
        {
            // Code 404, and a message taken from the text of ApiStatusCode.NotFound.
            ResponseCode = 404;
            Message = ApiStatusCode.NotFound.ToString();
        }
    }
}
