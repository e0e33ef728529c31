/*
 * Runs the server-side verification step for a set of client services and applies the answer
 * locally. GetLimits sends the payments service one request item per service.
 * HandleIsVerificationAllowed stores the verification id and methods in the client-service context
 * when the answer allows verification. HandleSetVerificationLimits turns category limits into
 * limit groups, assigns verified services to them and adjusts their maximum sums; Passed then
 * marks every service as verified and writes the overrides into the service definitions. All state
 * lives in the injected manager and context, not in this class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Client;
using Garvifen.BusinessObjects.KioskApi;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Verification;
using Garvifen.BusinessObjects.Verification;
using Garvifen.TerminalServer.PaymentsService;
using Interfaces;
using Interfaces.ClientService;
using Interfaces.Modules;
using Utilities;
using Utilities.ExtensionHelpers;

namespace PaymentModules
{
    public class VerificationProcess : IVerificationProcess
    {
        private readonly IPaymentsService _apiClient;
        private readonly IClientServiceManager _clientServiceManager;
        private readonly IClientServiceContext _clientServiceContext;
        /// <summary>
        /// Read live from the manager's IsDefaultState on each access.
        /// </summary>
        public bool VerificationForAnExistingPayment
        {
            get
            {
                return _clientServiceManager.IsDefaultState;
            }
        }

        public bool DontValidateAfterComplete { get; set; }
        protected static readonly ILog Logger = LogManager.GetLogger("VerificationProcess");

        public VerificationProcess()
        {
            _apiClient = DependencyManager.Resolve<IConnectionManager>().PaymentsService;
            _clientServiceContext = DependencyManager.Resolve<IClientServiceContext>();
            _clientServiceManager = DependencyManager.Resolve<IClientServiceManager>();
        }

 
       
        public KioskApiResult<VerificationCheckDataResult> GetLimits(IEnumerable<IClientService> clientServices)
        {
            return _apiClient.StartServiceVerification(GetUserServices(clientServices));
        }

        /// <summary>
        /// The current min and max come from each service's own definition, so s.Service.Service
        /// must be set for every item.
        /// </summary>
        private static List<UserServiceVerification> GetUserServices(IEnumerable<IClientService> clientServices)
        {
            return clientServices.Select(s => new UserServiceVerification {
                PayId = s.GetPayId(),
                ServiceId = s.ServiceId,
                CurrentPayMax = s.Service.Service.PayMax,
                CurrentPayMin = s.Service.Service.PayMin,
                PaymentMethodId = s.PaymentMethod,
                PropsStr = s.PropsStr
            }).ToList();
        }

        public bool HandleIsVerificationAllowed( KioskApiResult<VerificationCheckDataResult> response)
        {
            return HandleIsVerificationAllowed(response.Data);
        }

      /// <summary>
      /// Only an allowed answer stores the verification id and methods; a refusal leaves the
      /// context as it was.
      /// </summary>
      public bool HandleIsVerificationAllowed(VerificationCheckDataResult verification)
        {
            if (!verification.VerificationAllowed)
            {
                return false;
            }

            _clientServiceContext.SaveVerification(verification.VerificationId, verification.VerificationMethods);

            return true;

        }
        public bool HandleSetVerificationLimits(KioskApiResult<VerificationCheckDataResult> response)
        {
            var verifiedServices = response.Data.VerifiedServices;

            if (!response.Data.VerificationAllowed)
            {
                return false;
            }

            // Each category becomes a group whose members are the client services the manager
            // returns for the category's pay ids.
            var groups = response.Data.CategoriesLimits.Select(x =>
                new ClientServiceVerificationLimitGroup
                {
                    PayMaxOverride = x.MaxPaySum,
                    PaymentsLimitGroup =
                        x.PaymentsLimitGroup.Select(p => _clientServiceManager[p]).ToList()
                }).ToList();

            foreach (var service in verifiedServices)
            {
                var clientService = _clientServiceManager[service.PayId];
                // First throws InvalidOperationException when no group contains the service, so
                // every verified pay id must appear in some category.
                var limitGroup = groups.First(x => x.PaymentsLimitGroup.Contains(_clientServiceManager[service.PayId]));
                clientService.SetVerificationLimitGroup(limitGroup);
 
                // обновить ограничения оплаты
                if (!ValidationDataKey.NonOverrideablePaySums.Any(clientService.HasNotNullVariable))
                {
                    // Assigned only when none of the NonOverrideablePaySums variables is set; a
                    // null server override clears the previous one.
                    clientService.PayMaxOverride = service.PayMaxOverride;
                }                
                // This check runs whether or not the block above assigned the override. With a
                // server override of 5000 and a gateway variable of 3000, the override becomes
                // 3000; a variable that yields no decimal leaves the value unchanged.
                if (clientService.HasNotNullVariable("gateway_pay_max_override"))
                {
                    if (service.PayMaxOverride.HasValue)
                    {
                        var variable = clientService.Variables.First(v => v.Name == "gateway_pay_max_override");
                        var value = variable.ToNullableDecimal();
                        if (value.HasValue)  clientService.PayMaxOverride = Math.Min(service.PayMaxOverride.Value, value.Value);
                    }
                }
            }

            if (_clientServiceContext.VerificationInfo != null)
            {
                _clientServiceContext.VerificationInfo.TotalPayMax = response.Data.TotalPayMax;
                _clientServiceContext.VerificationInfo.CategoriesLimits = groups;
            }
            // Set when the manager reports verified or verification info exists; bool.ToString
            // stores the flag as "True".
            if (_clientServiceManager.IsVerified || _clientServiceContext.VerificationInfo != null)
            {
                _clientServiceContext.AllVariables["DoNotCloseKioskLock"] = true.ToString();
            }
            return true;
        }

        /// <summary>
        /// Same as the response overload without the per-service step: only the groups, the total
        /// maximum and the lock flag are updated.
        /// </summary>
        public bool HandleSetVerificationLimits(VerificationCheckDataResult verification)
        {
            if (!verification.VerificationAllowed)
            {
                return false;
            }

            var groups = verification.CategoriesLimits.Select(x =>
                new ClientServiceVerificationLimitGroup
                {
                    PayMaxOverride = x.MaxPaySum,
                    PaymentsLimitGroup =
                        x.PaymentsLimitGroup.Select(p => _clientServiceManager[p]).ToList()
                }).ToList();

            if (_clientServiceContext.VerificationInfo != null)
            {
                _clientServiceContext.VerificationInfo.TotalPayMax = verification.TotalPayMax;
                _clientServiceContext.VerificationInfo.CategoriesLimits = groups;
            }
            
            if (_clientServiceManager.IsVerified || _clientServiceContext.VerificationInfo != null)
            {
                _clientServiceContext.AllVariables["DoNotCloseKioskLock"] = true.ToString();
            }
            return true;
        }

        public void Passed()
        {
            // A set value is turned off; null is left as null.
            if (_clientServiceManager.ServerAllowedVerification.HasValue)
            {
                _clientServiceManager.ServerAllowedVerification = false;
            }

            foreach (var client in _clientServiceManager.ClientServices)
            {
                client.VerificationPassed = true;
                if (client.PayMaxOverride.HasValue)
                {
                    // The override is copied into the service definition's PayMax, so it stays in
                    // effect after this method returns.
                    client.Service.Service.PayMax = client.PayMaxOverride.Value;
                }
            }
            // Called once, after all services are updated.
            _clientServiceManager.NotifyCurrentServiceChanged();
        }
    }
}
