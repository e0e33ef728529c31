/*
 * Success response whose constructor presets the response code to 100.
 */
namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Default
{
    public class OkResponse: BaseApiResponse
    {
        public OkResponse()
        {
            ResponseCode = 100;
        }
    }
}
