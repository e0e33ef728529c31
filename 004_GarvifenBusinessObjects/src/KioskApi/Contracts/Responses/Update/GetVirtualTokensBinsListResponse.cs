/*
 * Returns the virtual token bins list as one single string.
 */
namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Update
{
    public class GetVirtualTokensBinsListResponse: BaseApiResponse
    {
        public string VirtualTokensBinsList { get; set; }
    }
}
