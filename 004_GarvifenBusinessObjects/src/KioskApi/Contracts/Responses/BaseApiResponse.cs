/*
 * Base of the API responses; each derived response carries this integer response code.
 */
namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses
{
    public class BaseApiResponse
    {
        public int ResponseCode { get; set; }
    }
}
