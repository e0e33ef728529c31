using System.Collections.Generic;
using Dispatcher.Xaml.Verification.ParameterModels;
using Interfaces.ClientService;

namespace Dispatcher.Helpers
{
    /// <summary>
    /// Starts the client verification.
    /// </summary>
    public static class VerificationManager
    {
        /// <summary>
        /// Opens the verification start page for the given services; null verifies all current
        /// services (StartPageViewModel).
        /// </summary>
        public static void StartVerification(ICollection<IClientService> clientServices)
        {
            UIDispatcher.LoadPage(UIDispatcher.VerificationStart, new PayServicesModel { Services = clientServices });
        }
    }
}
