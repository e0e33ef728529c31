using Garvifen.BusinessObjects.KioskApi;
using Interfaces;
using log4net;

namespace Network.ServiceClients.Base
{
    /// <summary>
    /// Receives the error code of a Kiosk.Api 400 answer. No code has a kiosk-side action yet, so
    /// each is logged.
    /// </summary>
    public class ApiErrorsHandler
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ApiErrorsHandler));
        private readonly IRemoteController _remoteController;

        public ApiErrorsHandler(IRemoteController remoteController)
        {
            _remoteController = remoteController;
        }

        public void HandleError(ApiStatusCode code)
        {
            Log.Warn($"Kiosk.Api error code {code} ({(int)code})");
        }
    }
}
