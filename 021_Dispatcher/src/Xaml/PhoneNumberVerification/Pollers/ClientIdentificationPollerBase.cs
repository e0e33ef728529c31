/*
 * Generic identification poller that builds requests from the current pay ids and applies each
 * response to the client's variables. Unlike BasePushPoller, it has no branch for selecting
 * another method, and it writes client_cns_id only when the response carries a non-zero id. It
 * keeps the last known cns id in _cnsId for the requests of derived pollers. A confirmed response
 * sets client_confirmed to "1" and starts requisite validation.
 */
using Interfaces.Network.Clients;
using Interfaces.RequisitesValidation;
using Network.Poll;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages;
using System.Linq;
using Utilities;
using Utilities.ExtensionHelpers;
using log4net;
using Garvifen.BusinessObjects;
using PaymentModules;
using Dispatcher.Xaml.PhoneNumberVerification.MonoPushIdentification;

namespace Dispatcher.Xaml.PhoneNumberVerification.Pollers
{
    public class ClientIdentificationPollerBase<Request, Response> : BasePoller<Request, Response>
        where Request : class, IBasePollPushRequest, new()
        where Response : class, IBasePollPushResponce
    {
        private IRequisitesValidator requisitesValidator;
        private long? _cnsId;

        protected IRequisitesValidator RequisitesValidator => requisitesValidator ?? (requisitesValidator = DependencyManager.Resolve<IRequisitesValidator>());

        /// <summary>
        /// Reads ClientServiceManager.ClientCnsId once and caches it. If that is null, _cnsId stays
        /// null, 0 is returned and the next read tries again. Example: a ClientCnsId of 42 returns
        /// 42 now and on later reads until a response replaces it.
        /// </summary>
        protected long CnsId => _cnsId ?? (_cnsId = ClientServiceManager.ClientCnsId) ?? default(long);

        public ClientIdentificationPollerBase(int interval, IPollerService<Request, Response> pollerService) : base(interval, pollerService)
        {
            GetRequest = GetPollRequest;
            ReceiveMessage = ReceivePollResponse;
        }

        protected virtual void ReceivePollResponse(Response response)
        {
            if (!response.Variables.IsEmpty())
            {
                foreach (var variable in response.Variables)
                {
                    ClientServiceManager.CurrentItem[
                        variable.Name, variable.VarType, variable.SortOrder, variable.KeyDislayValue,
                        variable.Uid, variable.ShowOnlyOnFullDetails] = variable.Value;
                }
            }
            if (response.ClientConfirmed)
            {
                Logger.Info("Клієнта ідетифіковано.");
                ClientServiceContext.IsClientConfirmed = response.ClientConfirmed;
                if (response.ClientCnsId != 0)
                    ClientServiceManager.CurrentItem[
                        "client_cns_id", VariableType.InternalVariable] = response.ClientCnsId;
                ClientServiceManager.CurrentItem[
                    "client_confirmed", VariableType.VariableBridge] = "1";
                ClientServiceManager.GlobalVariables.RemoveVariable("InProcessIdentificationForChangeService");
                ClientServiceManager.FillClientConfirmation();
                RequisitesValidator.BeginValidate(null);
            }
            // Runs whether or not the client is confirmed, so a cns id sent with an unconfirmed
            // response is still stored and replaces the cached value. For example, a response with
            // 77 makes the next CnsId read return 77.
            if (response.ClientCnsId != 0)
            {
                ClientServiceManager.CurrentItem[
                    "client_cns_id", VariableType.InternalVariable] = response.ClientCnsId;
                _cnsId = response.ClientCnsId;
            }
        }

        protected virtual Request GetPollRequest()
        {
            return new Request
                       {
                           PayId = ClientServiceManager.CurrentItem.GetPayId(),
                           PayIds = ClientServiceManager.ClientServices.Select(x => x.GetPayId())
                       };
        }
    }
}
