/*
 * Pairs an API status code with an account manager result.
 */
namespace Garvifen.BusinessObjects.KioskApi.Data
{
    public class ActionResultData
    {
        public ApiStatusCode ActionResult { get; set; }
        public IAccountManagerResultData Result { get; set; }
    }
}
