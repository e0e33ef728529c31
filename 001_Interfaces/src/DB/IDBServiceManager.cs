using System;
using System.Collections.Generic;
using Garvifen.BusinessObjects.Service;
using Interfaces.ClientService.Data;

namespace Interfaces.DB
{
    /// <summary>
    /// Service, button and group lookups, plus the calls that store them.
    /// </summary>
    public interface IDBServiceManager
    {
        Garvifen.BusinessObjects.Service.ServiceInfo GetServiceInfo(int serviceId);
        Garvifen.BusinessObjects.Service.ServiceInfo ServiceByIdentity(string identityValue);
        /// <summary>
        /// withoutPayMethod defaults to 0 in every lookup by BIN, card number, IBAN or credit card.
        /// </summary>
        Garvifen.BusinessObjects.Service.ServiceInfo ServiceByCardBIN(string bin, int withoutPayMethod = 0);
        Garvifen.BusinessObjects.Service.ServiceInfo ServiceByCardNumberBIN(string cardNumber, int withoutPayMethod = 0);

        ButtonInfo ButtonInfoToShow(int servId);

        void ClearUnusedData();

        bool ContainsPaymentMethodsExcept(int paymentMethodId);

        void DeleteServiceInfoById(int serviceId);

        Dictionary<int, string> ExistingServices { get; }

        /// <summary>
        /// payMethodId, includePayoutService and isCart recur across these lookups; each is 0 or
        /// false by default.
        /// </summary>
        ServiceInfo GetArmyAssistanceService(int payMethodId = 0, bool includePayoutService = false, bool isCart = false);

        List<ServiceInfo> GetBriefServiceInfoList(int buttonID, bool filterInvisible = true);

        ButtonInfo GetButtonInfo(int idButton);

        bool GetIsEnabledButton(int buttonId, int withoutPayMethod = 0);

        ServiceInfo GetMoneyTranferCardRegistarationService();

        ServiceInfo GetServiceForGroupButton(bool enablePayoutService, int payMethodId = 0);

        List<ServiceInfo> GetServiceForMainButton(IEnumerable<int> ServIds, int payMethodId = 0, bool includePayoutService = false, bool isCart = false);

        /// <summary>
        /// filter is a required Func&lt;int, bool, bool&gt; that the caller supplies.
        /// </summary>
        List<ServiceInfo> GetServiceInfoTop(int pageSize, int newServicesCount, Func<int, bool, bool> filter, int payMethodId = 0, int withoutPayMethodId = 0, bool includePayoutService = false, bool enablePayoutService = false, bool isCart = false);

        List<ServiceInfo> GetServicesForButton(int buttonId, int payMethodId = 0, int withoutPayMethodId = 0, bool includePayoutService = false, bool enablePayoutService = false, bool isCart = false);

        List<ServiceInfo> GetServicesForGroup(int groupid, int payMethodId = 0, int withoutPayMethodId = 0, bool includePayoutService = false, bool enablePayoutService = false, bool isCart = false);

        IEnumerable<ServiceInfo> GetServicesForTopButtons(int payMethodId = 0, bool includePayoutService = false, bool isCart = false);

        IEnumerable<int> GetServicesInTechnicalBrake();

        ServiceInfo GetUniversalPaymentService();

        List<ServicesGroup> Groups { get; }

        bool HasOfflineServices { get; }

        ServiceInfo IbanTransferService(int serviceId, int withoutPayMethod = 0);

        bool IsOnlineValidated(int serviceId);

        List<int> NotValidServicesList { get; }

        int? ParentButtonId(int buttonId);

        IDictionary<int, IServiceParameter[]> ServiceDataDictionary { get; }

        ServiceInfo UniversalCreditCardService(int serviceId, int withoutPayMethod = 0);

        ServiceInfo UniversalIbanService(int serviceId, int withoutPayMethod = 0);

        void UpdateButtonsInfo(ButtonInfo btnInfo);

        void UpdateServiceIntegrity(int servId, bool integrity);

        void UpdateServicesInfo(List<ServiceInfo> info);

        void UpdateServicesInfo(ServiceInfo serviceInfo, string serviceHash);

        /// <summary>
        /// Takes the same arguments as UpdateServicesInfo(ServiceInfo, string), so the two differ
        /// only by name.
        /// </summary>
        void UpdateServiceData(ServiceInfo serviceInfo, string serviceHash);

        IEnumerable<int> GetButtonIdsLevelsUp(int buttonId);

        void UpdateServicesInTechnicalBrake(IEnumerable<ServiceTechnicalBreak> servicesTechnicalBreak);
    }
}
