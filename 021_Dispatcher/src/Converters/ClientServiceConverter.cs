using System.Collections.Generic;
using System.Linq;
using Dispatcher.Context;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Client;
using Garvifen.BusinessObjects.CommunalProperties;
using Garvifen.BusinessObjects.Payments;
using Garvifen.BusinessObjects.Service;
using Interfaces.ClientService;
using log4net;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Converters
{
    /// <summary>
    /// Turns a payment kept outside the kiosk (a template, a past payment, an order) into a client
    /// service that can be paid again.
    /// </summary>
    public static class ClientServiceConverter
    {
        private static readonly ILog Logger = LogManager.GetLogger("ClientServiceConverter");

        /// <summary>
        /// A new client service of the payment's service, with the payment's requisites (its
        /// PropsStr and PropsStrHidden pairs, then its variables) and amount. Null when the kiosk
        /// does not know the service.
        /// </summary>
        public static IClientService ConvertToClientService(this IClientServiceConvertible item, bool isSelected = true, PaymentSource paymentSource = PaymentSource.Default)
        {
            var clientService = CreateClientService(item.ServiceId, $"платежу {item.PayId}");
            if (clientService == null)
            {
                return null;
            }

            foreach (var pair in item.PropsStr.GetParameterDictionary())
            {
                clientService[pair.Key] = pair.Value;
            }
            foreach (var pair in item.PropsStrHidden.GetParameterDictionary())
            {
                clientService[pair.Key, VariableType.Hidden] = pair.Value;
            }
            foreach (var variable in item.Variables ?? Enumerable.Empty<Variable>())
            {
                clientService[variable.Name, variable.VarType, variable.SortOrder, variable.KeyDislayValue, variable.Uid, variable.ShowOnlyOnFullDetails] = variable.Value;
            }

            clientService.UserMoneyCash = item.PayAmount;
            clientService.IsUserSelected = isSelected;
            clientService.PaymentSource = paymentSource;
            return clientService;
        }

        /// <summary>
        /// An ordered product paid as a client service of its own: its service, with its cost as
        /// the sum. Null when the kiosk does not know the service.
        /// </summary>
        public static IClientService ConvertToClientService(Product product, bool isSelected = true, PaymentSource paymentSource = PaymentSource.Default)
        {
            var clientService = CreateClientService(product.ServiceId, $"продукту \"{product.Name}\"");
            if (clientService == null)
            {
                return null;
            }

            clientService.UserMoneyCash = product.Cost;
            clientService.IsUserSelected = isSelected;
            clientService.PaymentSource = paymentSource;
            return clientService;
        }

        /// <summary>
        /// A utility of a communal bill paid as a client service of its own: the utility's
        /// service, with the bill's variables (its requisites) and the utility's sum, as a child
        /// of the bill's service (the current item). Null for a utility without a service
        /// (ServiceId 0) or whose service the kiosk does not know.
        /// </summary>
        public static IClientService ConvertCommunalToClientService(CommunalUtility utility, bool isSelected, PaymentSource paymentSource, int? parentServiceId = null, IList<Variable> parentVariables = null)
        {
            if (utility.ServiceId == 0)
            {
                return null;
            }

            var clientService = CreateClientService(utility.ServiceId, $"нарахування \"{utility.Name}\" (рахунок сервісу {parentServiceId})", utility.ServiceInfo);
            if (clientService == null)
            {
                return null;
            }

            foreach (var variable in parentVariables ?? Enumerable.Empty<Variable>())
            {
                clientService[variable.Name, variable.VarType, variable.SortOrder, variable.KeyDislayValue, variable.Uid, variable.ShowOnlyOnFullDetails] = variable.Value;
            }

            clientService.ParentService = ModuleContext.ClientServiceManager.CurrentItem;
            clientService.UserMoneyCash = utility.PayAmount;
            clientService.IsUserSelected = isSelected;
            clientService.PaymentSource = paymentSource;
            return clientService;
        }

        /// <summary>
        /// A new client service of the service (the known one if the kiosk lacks it); null, with
        /// a warning about what was converted, when there is none.
        /// </summary>
        private static IClientService CreateClientService(int serviceId, string what, ServiceInfo knownServiceInfo = null)
        {
            var serviceInfo = DBContext.ServiceManager.GetServiceInfo(serviceId) ?? knownServiceInfo;
            if (serviceInfo == null)
            {
                Logger.Warn($"Сервіс {serviceId} {what} не знайдено.");
                return null;
            }

            return ModuleContext.ClientServiceManager.CreateVariable(serviceInfo);
        }
    }
}

