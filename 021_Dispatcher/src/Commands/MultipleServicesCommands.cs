using System.Linq;
using System.Windows.Input;
using Dispatcher.Context;
using Dispatcher.Controls.Commands;
using Interfaces.ClientService;

namespace Dispatcher.Commands
{
    /// <summary>
    /// Commands of the several-services list.
    /// </summary>
    public static class MultipleServicesCommands
    {
        /// <summary>
        /// Runs after the "change" mark of a service (IClientService parameter) was toggled: at most
        /// one service takes the change. A newly marked service loses its amount so it takes what is
        /// left; an unmarked one, or one of fixed price, gets its amount back.
        /// </summary>
        public static readonly ICommand SelectDelivery = new RelayCommand(
            o =>
            {
                var service = o as IClientService;
                if (service == null)
                {
                    return;
                }

                var marked = service.IsDelivery;
                foreach (var clientService in ModuleContext.ClientServiceManager.ClientServices.ToList())
                {
                    if (clientService.IsDelivery && clientService != service)
                    {
                        clientService.RestoreCashAndInputMoney(true, true);
                    }
                    clientService.IsDelivery = false;
                }

                if (!marked || service.IsFixedPriceReal)
                {
                    service.RestoreCashAndInputMoney(true, true);
                    return;
                }

                service.UserMoneyInput = null;
                service.UserMoneyCash = null;
                service.IsDelivery = true;
            });
    }
}
