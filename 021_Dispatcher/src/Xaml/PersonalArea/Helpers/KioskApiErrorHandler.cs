using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.KioskApi;

namespace Dispatcher.Xaml.PersonalArea.Helpers
{
    /// <summary>
    /// Picks the text (message uid) shown to the client for an error answer of the kiosk API.
    /// </summary>
    public static class KioskApiErrorHandler
    {
        public static int GetApiErrorMessageUid(KioskApiError error)
        {
            switch (error?.StatusCode)
            {
                case ApiStatusCode.NotFound:
                    return Uids.NotFound;
                case ApiStatusCode.GENERAL_INVALID_PARAMETERS_VALUE:
                    return Uids.BadRequestData;
                default:
                    return Uids.ServiceTemporaryUnavailable;
            }
        }
    }
}
