using System.Collections.Generic;
using Dispatcher.Controls;
using Interfaces.ClientService;

namespace Dispatcher.Xaml.Verification.ParameterModels
{
    /// <summary>
    /// Parameter of the "Verification/StartPage" page: the services the client is verified for
    /// (all current services when not given).
    /// </summary>
    public class PayServicesModel : IPageParameter
    {
        public IEnumerable<IClientService> Services { get; set; }
    }
}
