using System;
using System.Collections.Generic;
using System.Linq;
using Dispatcher.Context;
using Dispatcher.Controls.Commands;
using Dispatcher.Helpers;
using Interfaces.ClientService;
using Interfaces.RequisitesValidation;

namespace Dispatcher.Xaml.PersonalArea.Factories
{
    /// <summary>
    /// Builds the commands that send a list of client services to payment.
    /// </summary>
    public static class PayCommandsFactory
    {
        /// <summary>
        /// Pays the ticked services of the list: they are added to the client service manager and
        /// then either validated (needValidation) or shown on the multiple services page. The
        /// command is enabled while at least one service is ticked.
        /// </summary>
        public static RelayCommand CreatePayCommand(IList<IClientService> services, IRequisitesValidator requisitesValidator, bool needValidation = true)
        {
            return new RelayCommand(o =>
                {
                    var selected = services.Where(s => s.IsUserSelected).ToList();
                    if (!needValidation)
                    {
                        LoadMultipleServicesPageCommandExecute(selected)(o);
                        return;
                    }

                    foreach (var clientService in selected)
                    {
                        ModuleContext.ClientServiceManager.AddVariable(clientService);
                    }
                    requisitesValidator.BeginValidate();
                },
                o => services.Any(s => s.IsUserSelected));
        }

        /// <summary>
        /// Puts the services (null entries skipped) in place of those of the client service
        /// manager and opens the multiple services page.
        /// </summary>
        public static Action<object> LoadMultipleServicesPageCommandExecute(IEnumerable<IClientService> services)
        {
            return o =>
            {
                var manager = ModuleContext.ClientServiceManager;
                manager.Clear();
                foreach (var clientService in services.Where(s => s != null))
                {
                    manager.AddVariable(clientService);
                }
                UIDispatcher.LoadMultipleServicesPage();
            };
        }
    }
}
