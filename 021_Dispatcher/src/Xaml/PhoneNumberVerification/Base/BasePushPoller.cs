/*
 * Generic poller that asks the server about push identification for the current client services
 * and applies the answer to client state. The constructor plugs GetPushRequest and
 * ReceivePushResponse into the BasePoller delegates. Each poll therefore builds a request from the
 * current pay ids and hands the response to the receive handler. A confirmed response writes the
 * client_confirmed variable that the push pages check, then starts requisite validation.
 */
using Dispatcher.Xaml.PhoneNumberVerification.MonoPushIdentification;
using Interfaces.ClientService;
using Interfaces.Network.Clients;
using Interfaces.RequisitesValidation;
using Network.Poll;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages;
using System.Linq;
using Utilities;
using Utilities.ExtensionHelpers;
using System.Windows.Threading;
using log4net;
using PaymentModules;
using Garvifen.BusinessObjects;
using Dispatcher.Helpers;

namespace Dispatcher.Xaml.PhoneNumberVerification.Base
{
    public class BasePushPoller<Request, Response> : BasePoller<Request, Response>
        where Request : class, IBasePollPushRequest, new()
        where Response : class, IBasePollPushResponce
    {
        private IRequisitesValidator requisitesValidator;

        protected IRequisitesValidator RequisitesValidator => requisitesValidator ?? (requisitesValidator = DependencyManager.Resolve<IRequisitesValidator>());

        public BasePushPoller(int interval, IPollerService<Request, Response> pollerService) : base(interval, pollerService)
        {
            GetRequest = GetPushRequest;
            ReceiveMessage = ReceivePushResponse;
        }

        protected virtual void ReceivePushResponse(Response response)
        {
            // A request to pick another method shows the error popup on the UI thread and skips
            // the rest, so no variables from that response are stored.
            if (response.NeedSelectOtherMethod)
            {
                Run.OnUiThread(null, () =>
                {
                    UIDispatcher.ShowMessageBox(new PushIdentificationErrorPopup(), 20, true, false, true);
                }, DispatcherPriority.Normal);
                return;
            }

            if (!response.Variables.IsEmpty())
            {
                foreach (var variable in response.Variables)
                {
                    ClientServiceManager.CurrentItem[variable.Name, variable.VarType, variable.SortOrder, variable.KeyDislayValue, variable.Uid, variable.ShowOnlyOnFullDetails] = variable.Value;
                }
            }
            if (response.ClientConfirmed)
            {
                Logger.Info("Клієнта ідетифіковано.");
                ClientServiceContext.IsClientConfirmed = response.ClientConfirmed;
                ClientServiceManager.CurrentItem["client_cns_id", VariableType.InternalVariable] = response.ClientCnsId;
                // Stored as "1" because the pages compare this variable against that string. The
                // cns id above is written even when it is 0.
                ClientServiceManager.CurrentItem["client_confirmed", VariableType.VariableBridge] = "1";
                ClientServiceManager.GlobalVariables.RemoveVariable("InProcessIdentificationForChangeService");
                ClientServiceManager.FillClientConfirmation();
                RequisitesValidator.BeginValidate(null);
            }
        }

        protected virtual Request GetPushRequest()
        {
            return new Request
            {
                PayId = ClientServiceManager.CurrentItem.GetPayId(),
                PayIds = ClientServiceManager.ClientServices.Select(x => x.GetPayId())
            };
        }
    }
}
