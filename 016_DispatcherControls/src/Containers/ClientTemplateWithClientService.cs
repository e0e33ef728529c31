/*
 * Plain pair holding a client service and a client payment detail, both settable and null until
 * assigned.
 */
using Interfaces.ClientService;
using Garvifen.BusinessObjects.Client;
namespace Dispatcher.Controls.Containers
{
    public class ClientTemplateWithClientService
    {
        public IClientService ServiceInfo { get; set; }
        public ClientPaymentDetail ClientTemplate { get; set; }
    }
}
