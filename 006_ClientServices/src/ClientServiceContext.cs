/*
 * Keeps the kiosk's payment-session state: which service is current, the list of client services
 * chosen for payment, the payment method, verification data, analytics values and UI text
 * overrides. Loading starts with a lookup of ServiceInfo by BIN, card number, identity or id.
 * SetCurrentService then puts that info and its EntryPage parameter on the manager's current item,
 * and LoadService picks the page to show from the service status and payment method.
 * AddChangeService validates a service that receives the change from an inserted bill on a
 * background thread, then AddChangeServiceInternal adds it and stacks the bill. Clear and
 * ClearContext reset this state between customers, and ClearContext also closes kiosk locks.
 * Collaborators are resolved from DependencyManager on first use and cached in the private fields.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows.Threading;
using Interfaces;
using Interfaces.CashValidator;
using Interfaces.CashValidator.Enums;
using Interfaces.ClientService;
using Interfaces.ClientService.Data;
using Interfaces.DataStructures;
using Interfaces.DB;
using Interfaces.DB.Enums;
using Interfaces.PaymentReceiver;
using Interfaces.RequisitesValidation;
using Interfaces.Statistic;
using Interfaces.UI;
using log4net;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Client;
using Garvifen.BusinessObjects.CommunalProperties;
using Garvifen.BusinessObjects.DataKeys;
using Garvifen.BusinessObjects.Payments;
using Garvifen.BusinessObjects.Service;
using Garvifen.BusinessObjects.Statistic;
using Garvifen.BusinessObjects.Verification;
using Utilities;
using Utilities.DataStructures;
using Utilities.ExtensionHelpers;

// ReSharper disable PossibleInvalidOperationException
// ReSharper disable CheckNamespace

namespace ClientServices
{
    /// <summary>
    /// One instance holds the state listed below. Each collaborator it calls is reached through a
    /// lazy property rather than a constructor argument, except the kiosk data field, which is
    /// resolved at construction.
    /// </summary>
    internal class ClientServiceContext : IClientServiceContext, IReseolveAfterInstall
    {
        /// <summary>
        /// Client services whose ServiceGroupId equals this value are checked for duplicates
        /// against an extended list of detail names instead of the plain list.
        /// </summary>
        private const int BankGroupId = 9;

        private static readonly ILog Logger = LogManager.GetLogger("ClientServiceContext");

        #region Dependecy Properties

        /// <summary>
        /// Builds a new proxy for the given service on every access; nothing is cached.
        /// </summary>
        public IServiceVariableProxy this[IClientService clientService] { get { return new ServiceVariableProxy(clientService); } }
        /// <summary>
        /// Resolved on the first read and kept in the matching field of the Private Class
        /// Properties region. The other dependency properties below follow the same pattern.
        /// </summary>
        public IClientServiceManager ClientServiceManager { get { return _clientServiceManager ?? (_clientServiceManager = DependencyManager.Resolve<IClientServiceManager>()); } }
        protected IPaymentsReceiver PaymentsReceiver { get { return _paymentsReceiver ?? (_paymentsReceiver = DependencyManager.Resolve<IPaymentsReceiver>()); } }
        protected IUIManager UIManager { get { return _uiManager ?? (_uiManager = DependencyManager.Resolve<IUIManager>()); } }
        public IServiceParametersProvider ServiceParametersProvider { get { return _serviceParametersProvider ?? (_serviceParametersProvider = DependencyManager.Resolve<IServiceParametersProvider>()); } }
        protected IDBServiceManager ServiceInfoProvider { get { return _dbServiceManager ?? (_dbServiceManager = DependencyManager.Resolve<IDBServiceManager>()); } }
        protected IDBKioskLockManager KioskLockManager { get { return _kioskLockManager ?? (_kioskLockManager = DependencyManager.Resolve<IDBKioskLockManager>()); } }
        /// <summary>
        /// Unlike its neighbours this has no backing field. It resolves the payments receiver again
        /// on each read and returns that receiver's Validator.
        /// </summary>
        private ICashValidator CashValidator { get { return DependencyManager.Resolve<IPaymentsReceiver>().Validator; } }
        private IDBDispenserManager DispenserManager { get { return _dispenserManager ?? (_dispenserManager = DependencyManager.Resolve<IDBDispenserManager>()); } }
        protected IStatisticAccounter StatisticAccounter { get { return _statisticAccounter ?? (_statisticAccounter = DependencyManager.Resolve<IStatisticAccounter>()); } }
        private IRequisitesValidator RequisitesValidator { get { return _requisitesValidator ?? (_requisitesValidator = DependencyManager.Resolve<IRequisitesValidator>()); } }
        #endregion

        #region Implementation of IClientServiceContext

        /// <summary>
        /// Proxy built without a variable type, next to UserVariables, which is limited to
        /// VariableType.User. LoadService reads "card_reader_value" through UserVariables, and
        /// AddChangeService writes "IsMultiService" through AllVariables.
        /// </summary>
        public IServiceVariableProxy AllVariables { get; } = new ServiceVariableProxy();

        public IServiceVariableProxy UserVariables { get; } = new ServiceVariableProxy(VariableType.User);

        /// <summary>
        /// Updated by UpdateOverrideUids and GetValidationPage, and emptied in Clear.
        /// </summary>
        public IBindableStorage OverrideUids { get; } = new BindableStorage();

        /// <summary>
        /// Replaced by either UpdateOverrideUiText overload and emptied in Clear.
        /// </summary>
        public IBindableStorage OverrideUiText { get; } = new BindableStorage();

        /// <summary>
        /// AddChangeServiceInternal sets this to true. Clear resets it, and so does
        /// CheckServicesForClientConfirmation when one service is left. AddChangeService reads it
        /// to decide whether to open the multi-service receive page.
        /// </summary>
        public bool IsMultiService { get; set; }
        public bool IsBatchContext { get; set; }
        public bool IsAddTemplate { get; set; }
        /// <summary>
        /// Set only by SaveVerification and reset to null by Clear. AddChangeServiceInternal uses
        /// its TotalPayMax to cap the PayMax of a change service.
        /// </summary>
        public VerificationInfo VerificationInfo { get; private set; }

        public void SaveVerification(long verificationId, ICollection<VerificationMethod> verificationMethods)
        {
            // The id is also stored as a temporary variable, so code that reads variables rather
            // than this object can see it.
            AllVariables["verification_id", VariableType.Temporary] = verificationId;
            VerificationInfo = new VerificationInfo { VerificationMethods = verificationMethods, VerificationId = verificationId };
        }


        /// <summary> Найти и загрузить сервис по CardBIN </summary>
        public bool LoadServiceByCardBIN(string bin, bool showTimer = true)
        {
            // The BIN is logged as given. The card-number overload below logs a masked value
            // instead.
            Logger.InfoFormat("Загружаем сервис с CardBIN = {0}", bin);

            // WithoutPayMethod is 0 while the cash validator is busy, paused or idling, and 1
            // otherwise.
            var srvInfo = ServiceInfoProvider.ServiceByCardBIN(bin, WithoutPayMethod);
            return LoadServiceFromInfo(bin, "CardBIN", showTimer, srvInfo);
        }


        /// <summary> Найти и загрузить сервис по номеру карты </summary>
        public bool LoadServiceByCardNumberBIN(string pan, out bool isDefaultFallback, bool showTimer = true)
        {
            // The full PAN is masked with HideEndPan before it reaches the log and the "not found"
            // message.
            Logger.InfoFormat("Загружаем сервис с CardBIN = {0}", pan.HideEndPan());

            var srvInfo = ServiceInfoProvider.ServiceByCardNumberBIN(pan, WithoutPayMethod);
            // A failed lookup counts as no fallback.
            isDefaultFallback = srvInfo?.IsDefaultFallback ?? false;
            if (isDefaultFallback)
            {
                // The global flag is set before the page is loaded, so the loaded service can
                // already see it.
                ClientServiceManager.GlobalVariables.SetValue("UnknownBinOnDefaultService", true);
            }
            var success = LoadServiceFromInfo(pan.HideEndPan(), "CardBIN", showTimer, srvInfo);
            if (!success)
            {
                // LoadServiceFromInfo reports success for any service it finds, even when
                // LoadService itself returns false. So this removal runs only when the lookup
                // found nothing.
                ClientServiceManager.GlobalVariables.RemoveVariable("UnknownBinOnDefaultService");
            }
            return success;
        }

        public bool LoadServiceByIdentity(string identity, bool showTimer = true)
        {
            Logger.InfoFormat("Загружаем сервис с Identity = {0}", identity);

            // Unlike the BIN lookups, no WithoutPayMethod argument is passed here.
            var srvInfo = ServiceInfoProvider.ServiceByIdentity(identity);
            return LoadServiceFromInfo(identity, "Identity", showTimer, srvInfo);
        }

        /// <summary> Очистить не валидные сервисы. Возвращает, остались ли сервисы в списке </summary>
        public bool RemoveInvalidServices()
        {
            // In the default state nothing is removed and the start page is not loaded; the caller
            // just gets false.
            var csManager = ClientServiceManager;
            if (csManager.IsDefaultState) return false;
            // The loop walks backwards so that removing an item does not shift the indices still
            // to be visited.
            for (var i = csManager.ClientServices.Count - 1; i >= 0; i--)
            {
                var client = csManager.ClientServices[i];
                // A service is kept if it is valid or if its PaymentSource includes
                // RemoteServicePayment. Every other service is dropped.
                if (client.IsValid || client.PaymentSource.HasFlag(PaymentSource.RemoteServicePayment)) continue;
                Logger.InfoFormat(string.Format("Сервис #{0}. Реквизиты = {1}. Не помечен как успешно прошедший валидацию, удаляем его из списка выбранных на оплату", client.ServiceId, client.PropsStrHidden));
                csManager.RemoveVariable(client);
            }

            // An empty list sends the UI back to the start page. The false result tells the caller
            // there is nothing left to pay.
            if (csManager.ClientServices.Count < 1)
            {
                UIManager.LoadStartPage();
                return false;
            }
            return true;
        }

        /// <summary> Очистить сервисы по условию. Возвращает, остались ли сервисы в списке </summary>
        public bool RemoveServicesWhere(Func<IClientService, bool> predicate)
        {
            var csManager = ClientServiceManager;
            // A null predicate returns false without removing anything and without loading the
            // start page, so false does not always mean the list is empty.
            if (csManager.IsDefaultState || predicate == null) return false;
            for (var i = csManager.ClientServices.Count - 1; i >= 0; i--)
            {
                var client = csManager.ClientServices[i];
                if (predicate(client))
                {
                    Logger.InfoFormat(string.Format("Видаляємо Сервіс #{0}. Реквізити = {1}.", client.ServiceId, client.PropsStrHidden));
                    csManager.RemoveVariable(client);
                }
            }

            if (csManager.ClientServices.Count < 1)
            {
                UIManager.LoadStartPage();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true whenever srvInfo is not null, whatever LoadService returns; value and type
        /// only feed the "not found" log message.
        /// </summary>
        private bool LoadServiceFromInfo(string value, string type, bool showTimer, ServiceInfo srvInfo)
        {
            if (srvInfo != null)
            {
                LoadService(srvInfo, showTimer);
                Logger.Info(string.Format("Cервис {0} загружен", srvInfo.Service.ServiceName));
            }
            else
            {
                Logger.Info(string.Format("Сервис с {0} = {1} не найден", type, value));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Switches the current item to another service and its EntryPage, with no status check and
        /// no page navigation.
        /// </summary>
        public void ChangeUpService(int serviceID)
        {
            var info = ServiceInfoProvider.GetServiceInfo(serviceID);
            if (info == null)
            {
                Logger.DebugFormat("Сервис {0} не найден", serviceID);
                return;
            }
            SetCurrentService(info);
        }

        /// <summary>
        /// Unlike SetCurrentService, this keeps the current item's EntryPage and does not read the
        /// EntryPage parameter.
        /// </summary>
        public void LoadServiceOnly(ServiceInfo info)
        {
            ClientServiceManager.CurrentItem.Service = info;
            ClientServiceManager.NotifyCurrentServiceChanged();
        }

        public bool LoadService(ServiceInfo info, bool showTimer = true, bool isBackProcess = false, bool reloadPage = false, bool needCloseDialogWindow = true)
        {
            Logger.DebugFormat("Загрузка сервиса {0}", info);
            // This must run first: it fills EntryPage from the service parameters, and the page
            // choice below reads that value.
            SetCurrentService(info);

            var entry = ClientServiceManager.CurrentItem.EntryPage;
            if (entry == null) return false;
            // Any status other than Open, such as Expires or Empty from GetServiceStatus, falls
            // through to the service-disabled page.
            if (GetServiceStatus(info) == ServiceStatus.Open)
            {
                // A click is counted only for open services, with a zero amount.
                StatisticAccounter.Add(StatisticTypes.CountClick, info.Service.ServiceID, decimal.Zero);

                try
                {
                    // If the entry page opens as a popup, nothing more is needed. An exception
                    // from the UI manager is logged and turned into false.
                    if (UIManager.LoadPopupPage(entry))
                    {
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex.Message, ex);
                    return false;
                }

                // An empty intersection of payment methods across the listed services means
                // nothing can be paid. Invalid services are removed, which may return the UI to
                // the start page.
                if (AvailablePaymentMethods.Length == 0)
                {
                    Logger.Error("Критическая ошибка логики. AvailablePaymentMethods.Length == 0, " + string.Format("Service.Id = {0}. {1}", info.Service?.ServiceID, info.Name));
                    RemoveInvalidServices();
                    return false;
                }

                // A value from the card reader sends the customer straight to the entry page,
                // skipping the payment-method choice.
                if (!string.IsNullOrEmpty(UserVariables["card_reader_value"] as string))
                {
                    UIManager.LoadPage(entry, showTimer, isBackProcess, reloadPage, needCloseDialogWindow);
                    return true;
                }

                var isPayoutService = ClientServiceManager.CurrentItem.IsPayoutService;
                // For payout services, direct payment is swapped for the payment method of the
                // first commission entry. Setting PayMethod also writes it to the NCP context and
                // to every listed service. With no commission entry the load stops.
                if (isPayoutService && PayMethod == PaymentMethod.DirectPayment.GetId())
                {
                    var firstPaymentMethod = info.PayCommissions?.FirstOrDefault()?.PaymentMethod;
                    if (!firstPaymentMethod.HasValue)
                        return false;
                    PayMethod = firstPaymentMethod.Value;
                }

                // Если метод оплаты «прямой перевод», выполняем переадресацию на окно выбора метода оплаты
                UIManager.LoadPage((PayMethod == PaymentMethod.DirectPayment.GetId() && !_pagesWithoutPaymentMethod.Contains(entry)) ? "MultiplyServices/ChoosePaymentMethod" : entry, showTimer, isBackProcess, reloadPage, needCloseDialogWindow);
                return true;
            }
            UIManager.LoadServiceDisabledPage();
            return false;
        }

        /// <summary>
        /// Entry pages that are opened directly even when the payment method is still direct
        /// payment, instead of going through the payment-method choice page.
        /// </summary>
        private readonly List<string> _pagesWithoutPaymentMethod = new List<string>
            {
            "WebWindow/WebStart",
            "MoneyTransfers/CardRegistration",
                "MoneyTransfers/ReceiveTransfer",
                "CityID/CityIdQrToSite"
            };

        /// <summary>
        /// By default the whole context is cleared and kiosk locks are closed before the lookup, so
        /// the previously chosen services are gone. The bool result of the inner LoadService is not
        /// passed on.
        /// </summary>
        public void LoadService(int serviceID, bool clearServiceContext = true, bool showTimer = true, bool isBackProcess = false)
        {
            if (clearServiceContext)
            {
                ClearContext();
            }

            var info = ServiceInfoProvider.GetServiceInfo(serviceID);
            if (info != null)
            {
                LoadService(info, showTimer, isBackProcess);
            }
            else
            {
                Logger.InfoFormat("Сервис (serviceID = '{0}') не найден.", serviceID);
            }
        }

        /// <summary>
        /// Страница выбора метода оплаты
        /// </summary>
        public void LoadChoosePaymentMethodPage(bool showTimer = true, bool isBackProcess = false)
        {
            UIManager.LoadPage("MultiplyServices/ChoosePaymentMethod", showTimer, false);
        }

        /// <summary>
        /// A null serviceInfo is looked up under service id 0. Checks run in order: expiration
        /// first, then dispenser stock, and Open is returned only if neither check fires.
        /// </summary>
        public ServiceStatus GetServiceStatus(ServiceInfo serviceInfo)
        {
            var serviceId = 0;
            if (serviceInfo != null)
                serviceId = serviceInfo.Service.ServiceID;

            var expDate = ServiceParametersProvider.GetValue<string>(serviceId, "ExpirationDate");
            // An ExpirationDate that DateTime.TryParse cannot read is ignored, and the service
            // stays eligible for Open.
            if (!string.IsNullOrEmpty(expDate))
            {
                DateTime parsed;
                if (DateTime.TryParse(expDate, out parsed) && parsed < DateTime.Now)
                    return ServiceStatus.Expires;
            }
            // Services tied to a dispenser cell are Empty when the cell has no product record or a
            // value of 0 or less. For example, a value of 0 gives Empty and a value of 3 continues
            // to Open.
            var cellId = ServiceParametersProvider.GetValue<int?>(serviceId, "DispenserOpeningCell");
            if (cellId != null)
            {
                var cellProduct = DispenserManager.GetCellProduct(cellId.Value);
                if ((cellProduct?.Value ?? 0) <= 0)
                    return ServiceStatus.Empty;
            }
            return ServiceStatus.Open;
        }

        /// <summary>
        /// Returns true only when a matching service is already listed, after showing an info
        /// message. Callers then refuse the new service.
        /// </summary>
        private bool CheckServiceWithFollowingDetails(IClientService service)
        {
            if (service == null)
                return false;

            // Missing settings along the chain count as duplicates being allowed, so no check is
            // made.
            if (!(service?.Service?.Service?.AllowDuplicatesPayments ?? true))
            {
                var servGroup = service.ServiceGroupId;
                var extendCheck = servGroup == BankGroupId;

                // Bank-group services compare against the extended detail list, and names are then
                // matched with HasVariableName and CompareVariableName instead of exact equality.
                var detailsForCheck = extendCheck ? service.DetailsForCheckingDuplicates.GetExtendedDetailsForCheckingDuplicatesList() : service.DetailsForCheckingDuplicates;
                var sevUserVars = service.Variables.Where(x => detailsForCheck.Contains(x.Name));
                // If the service has none of the listed detail variables, there is nothing to
                // compare and it is not a duplicate.
                if (sevUserVars?.Any() != true)
                    return false;

                // Only other services of the same group are compared; the service itself is
                // excluded by reference.
                var existServices = ClientServiceManager.ClientServices.Where(x => x.ServiceGroupId == servGroup && x != service);
                // A duplicate is any listed service that has a variable with a matching name and
                // the same value text as one of the new service's detail variables.
                if (existServices.Any(s =>
                    s.Variables.Where(x => extendCheck ? sevUserVars.HasVariableName(x.Name) : sevUserVars.HasVariable(x.Name))
                    .Any(p => sevUserVars.Any(v => (extendCheck ? v.Name.CompareVariableName(p.Name) : v.Name == p.Name) && v.Value.ToString() == p.Value.ToString()))))
                {
                    Logger.Debug("Сервіс із введеними реквізитами наявний у списку платежів.");
                    UIManager.ShowInfoMessageBox(Uids.ServiceWithTheEnteredDetailsIsAvailable, 10, true, null, null);
                    return true;
                }
            }

            return false;
        }

        public void AddChangeService(IClientService service, bool needOnlineValidation = true)
        {
            // Confirmation data is filled in before the duplicate check.
            ClientServiceManager.FillClientConfirmation(service); // Заполнение сервиса на сдачу подтверждением плательщика.
            // A duplicate gives the inserted bill back and stops before the validation window is
            // shown.
            if (CheckServiceWithFollowingDetails(service))
            {
                CashValidator.ReturnBill();
                return;
            }
            UIManager.ShowValidationWindow();
            // Online validation runs off the UI thread. Each failure path below returns the bill
            // through CashValidator.ReturnBill.
            Run.OnBackgroundThread(() =>
            {
                // Captured before AddChangeServiceInternal sets IsMultiService. The multi-service
                // receive page is opened only when this is the first switch into multi-service
                // mode.
                var loadMultiplyServicesPage = !IsMultiService;
                if (needOnlineValidation)
                {
                    if (IsMultiService)
                    {
                        // Recorded as a variable so CheckServicesForClientConfirmation can tell
                        // that multi-service mode was active before this change service.
                        AllVariables["IsMultiService"] = true;
                    }
                    // IsValidationForChangeService is true only while the requisites validator
                    // runs, so code reached from it can tell this validation apart.
                    IsValidationForChangeService = true;
                    var result = RequisitesValidator.ValidateAndSetOverrideParams(service);
                    IsValidationForChangeService = false;
                    if (result == null || !result.ValidateResult)
                    {
                        UIManager.ShowInfoMessageBox(2508, 10, false, null, null);
                        CashValidator.ReturnBill();
                        return;
                    }

                    // The change is the inserted bill minus the cash the listed services can still
                    // take. For example, a 500 bill and a MaxPossibleCash of 320 give 180, which
                    // must lie between PayMin and RealPayMax. With no current denomination the
                    // bill counts as 0.
                    var changeSum = PaymentsReceiver.CurrentDenomination.GetValueOrDefault() - ClientServiceManager.MaxPossibleCash;
                    if (changeSum > service.RealPayMax || changeSum < service.PayMin)
                    {
                        UIManager.ShowInfoMessageBox(2625, 10, false, null, null);
                        CashValidator.ReturnBill();
                        return;
                    }


                    // A kiosk property that limits change to a single bill marks the service and
                    // makes the receiver wait for payments to close.
                    if (OnlyOneBillForChange)
                    {
                        service["OnlyOneBillForChange"] = "1";
                        PaymentsReceiver.InWaitClosePayments = true;
                    }

                    // If the UI manager says the client must be verified, adding is left to the
                    // callback. The callback lifts the non-identified sum limit and adds with
                    // needConfirmClient set, which also stops the receive page from loading.
                    if (UIManager.CheckIfYouNeedToVerifyClientForChangeService(service, () =>
                    {
                        service.Service.Service.UseMaxNonIdentifiedSum = false;
                        AddChangeServiceInternal(service, loadMultiplyServicesPage, true);
                    }))
                    {
                        return;
                    }
                }
                // This is reached when online validation is off, or when validation passed and no
                // client verification is needed.
                AddChangeServiceInternal(service, loadMultiplyServicesPage);
            });
        }

        /// <summary>
        /// Adds a change service, stacks the bill when the validator state allows it, and may open
        /// the multi-service receive page.
        /// </summary>
        private void AddChangeServiceInternal(IClientService service, bool loadMultiplyServicesPage, bool needConfirmClient = false)
        {
            // Set before the null check and put back to false if there is no service.
            IsMultiService = true;
            if (service == null)
            {
                IsMultiService = false;
                Logger.InfoFormat("Сервис для сдачи пустой");
                CashValidator.ReturnBill();
            }
            else
            {
                Logger.InfoFormat("Добавлен сервис для сдачи {0}", service);

                service.PaymentSource = PaymentSource.ChangeService;
                // When a verified service is already listed, the change service's PayMax is capped
                // by what the verification still allows. For example, a TotalPayMax of 10000 with
                // 7000 already listed leaves 3000, so a PayMax of 5000 becomes 3000. The remaining
                // amount is never below 0.
                if (ClientServiceManager.ClientServices.Any(cs => cs.IsVerified) && VerificationInfo != null)
                {
                    var maxPossiblePaySum = Math.Max(VerificationInfo.TotalPayMax - ClientServiceManager.ClientServices.Sum(x => x.TotalPaySum), 0M);

                    if (service.Service.Service.PayMax != null)
                    {
                        service.Service.Service.PayMax = Math.Min(maxPossiblePaySum, (service.Service.Service.PayMax.Value));
                        Logger.InfoFormat("Встановлюємо PayMax = {0:N2} (на основі Verification.TotalPayMax) для сервісу решти {1}.", service.Service.Service.PayMax, service);
                    }
                }
                // This is the PayMax variable of the current item, not of the change service.
                var payMax = ClientServiceManager.CurrentItem.Variables.FirstOrDefault(x => x.Name == "PayMax" && x.HasValue)?.Value as decimal?;
                // Only when no cash amount is set yet, the receive page will load, and PayMax is
                // known: the amount is raised to at least the verification limit without
                // commission, and cash is set to amount plus commission. For example, 1000 with a
                // commission of 15 gives a UserMoneyCash of 1015.
                if (ClientServiceManager.CurrentItem.UserMoneyCash == null && loadMultiplyServicesPage && payMax != null)
                {
                    payMax = Math.Max(payMax.Value, ClientServiceManager.CurrentItem.VerificationMaxPossibleCashWithoutComission);
                    ClientServiceManager.CurrentItem.UserMoneyInput = payMax.Value;
                    ClientServiceManager.CurrentItem.UserMoneyCash = ClientServiceManager.CurrentItem.GetCommissionByPaySum(payMax.Value) + payMax.Value;
                    // A paid item whose cash no longer covers the new total is marked unpaid
                    // again.
                    if (ClientServiceManager.CurrentItem.TotalCashSum < ClientServiceManager.CurrentItem.UserMoneyCash &&
                        ClientServiceManager.CurrentItem.IsPaid)
                    {
                        ClientServiceManager.CurrentItem.IsPaid = false;
                    }
                }

                ClientServiceManager.AddVariable(service);
                // StackBill is not sent in the states listed in _notAllowStackBillSates. The bill
                // stays in the validator and only a log line records it.
                if (!_notAllowStackBillSates.Contains(CashValidator.CurrentState))
                {
                    Logger.InfoFormat("Вкладаємо банкноту. CashValidator.CurrentState = {0}.", CashValidator.CurrentState);
                    CashValidator.StackBill();
                    Logger.InfoFormat("Команда StackBill відправлена. CashValidator.CurrentState = {0}.", CashValidator.CurrentState);
                }
                else
                {
                    Logger.InfoFormat("Не вдалося вкласти банкноту через те, що купюро приймач в статусі: {0}.", CashValidator.CurrentState);
                }
                
                // If the receive page is already showing, its dialog is closed.
                if (UIManager.ScreenPageName == "MultiplyServices/MultiplyServicesReceive")
                {
                    UIManager.CloseDialog();
                }

                // With client confirmation pending, the verification flow has already taken over
                // the screen, so the receive page is not loaded. IsPaymentPaused is set before the
                // page loads.
                if (!needConfirmClient && loadMultiplyServicesPage)
                {
                    IsPaymentPaused = true;
                    UIManager.LoadPage("MultiplyServices/MultiplyServicesReceive", true, false, false, false);
                }
            }
        }

        public void PausePayment()
        {
            // Only the flag changes here; the payments receiver is not paused, unlike in
            // LoadFinTelVerificationPage.
            IsPaymentPaused = true;
        }

        public void ContinuePayment()
        {
            IsPaymentPaused = false;
        }

        /// <summary>
        /// Set by PausePayment, by AddChangeServiceInternal before it opens the receive page, and
        /// by LoadFinTelVerificationPage. Cleared by ContinuePayment and by the private Clear.
        /// </summary>
        public bool IsPaymentPaused { get; private set; }

        public bool IsValidationForChangeService { get; private set; }

        public bool ContainsChangeService
        {
            // True if any listed service has exactly PaymentSource.ChangeService.
            get { return ClientServiceManager.ClientServices.Any(x => x.PaymentSource == PaymentSource.ChangeService); }
        }

        /// <summary>
        /// Declared volatile so that reads on any thread see the latest write; it is written from
        /// Clear and from callers.
        /// </summary>
        private volatile bool _isClientConfirmed;
        public bool IsClientConfirmed
        {
            get { return _isClientConfirmed; }
            set
            {
                // A repeated value is ignored. When the value changes, it is copied onto every
                // service in the list at that moment; services added later do not get it from
                // here.
                if (_isClientConfirmed == value) return;

                _isClientConfirmed = value;
                ClientServiceManager.ClientServices.Foreach(x => x.IsClientConfirmed = value);
            }
        }

        public void InvalidateLastService()
        {
            Logger.InfoFormat("Установка состояния последнего сервиса в 'не валиден'");
            // Marks LastItem, not CurrentItem, so RemoveInvalidServices will drop it unless it is
            // a remote service payment.
            var client = ClientServiceManager.LastItem;
            if (client == null)
            {
                Logger.Warn("Список сервисов пуст !");
                return;
            }

            client.IsValid = false;
        }

        public string GetValidationPage()
        {
            // Uses the current item and discards the isBackProcess output.
            return GetValidationPage(ClientServiceManager.CurrentItem, out _);
        }

        /// <summary>
        /// Picks the page to show after a service's data has been validated. Known entry pages are
        /// matched first, often together with the type name of the page on screen. Other entry
        /// pages are decided by which service variables exist, in a fixed priority order. An empty
        /// string means no special page. Some branches also write service variables or UI overrides
        /// as a side effect.
        /// </summary>
        public string GetValidationPage(IClientService service, out bool? isBackProcess)
        {
            var page = string.Empty;
            isBackProcess = null;
            var isKnownEntryPage = true;
            switch (service.EntryPage)
            {
                case "Skarb/CredentialsEnter":
                    page = "Skarb/SkarbResult";
                    break;

                case "Etravels/EtravelsEnter":
                case "EtravelsInternational/EtravelsEnter":
                    page = "Etravels/EtravelsValidationInfo";
                    break;

                case "EtravelsBlock/EtravelsBlockEnter":
                    page = "EtravelsBlock/EtravelsBlockValidationInfo";
                    break;

                case "KievEnergo/KievEnergoEnter":
                    page = "KievEnergo/CountersEnter";
                    break;

                case "BratavexTickets/Enter":
                case "BratavexUni/Enter":
                    page = "BratavexTickets/Summary";
                    break;

                case "BratavexPlaceTickets/Enter":
                    page = "BratavexPlaceTickets/Summary";
                    break;

                case "BNK/UserEnter":
                    // From any screen other than IbanEnterPage, the page stays empty.
                    if (UIManager.ScreenPage.GetType().Name == "IbanEnterPage")
                    {
                        page = "MultiplyServices/ServiceAmountEnter";
                    }
                    break;

                case "ProductOrder/ProductInfo":
                    page = "MultiplyServices/ServiceFinally";
                    break;

                // A two-step flow: the cardholder-name screen leads to SMS confirmation and marks
                // the service to show details there, and the SMS screen leads to the success page.
                case "MoneyTransfers/CardRegistration":
                    if (UIManager.ScreenPage.GetType().Name == "EnterCardholderName")
                    {
                        page = "MoneyTransfers/SmsConfirm";
                        service["NeedShowDetailsOnSmsPage"] = true.ToString();
                        service["NeedSetLastCommandsOnPreviousPage"] = true.ToString();
                    }
                    else if (UIManager.ScreenPage.GetType().Name == "SmsConfirm")
                    {
                        page = "MoneyTransfers/CardLinkedSuccessfully";
                    }
                    break;

                case "MoneyTransfers/ReceiveTransfer":
                    // Steps are recognised either by the page on screen or by the
                    // Verification.InitialPage variable, so the flow can also resume after
                    // verification. From the SMS step, online validation is required and the
                    // sub-header text is overridden before card registration.
                    if (UIManager.ScreenPage.GetType().Name == "SmsConfirm" || service.HasVariable("Verification.InitialPage", "MoneyTransfers/SmsConfirm"))
                    {
                        service["ClientService.RequireOnlineValidation"] = true.ToString();
                        UpdateOverrideUids(new Dictionary<string, string> { { "sub_header", Uids.VelriTroTransfers.ToString() } });
                        page = "MoneyTransfers/CardRegistration";
                    }
                    else if (UIManager.ScreenPage.GetType().Name == "CardRegistration" || service.HasVariable("Verification.InitialPage", "MoneyTransfers/CardRegistration"))
                    {
                        page = "MoneyTransfers/TransferAmount";
                    }
                    else if (UIManager.ScreenPage.GetType().Name == "TransferAmount")
                    {
                        page = "MoneyTransfers/TransferSentSuccessfully";
                    }
                    break;

                case "MoneyTransfers/SendTransfer":
                    // The flag is matched against the text "True". It is removed afterwards, so
                    // the next call does not send the customer to the phone page again. Single
                    // throws unless exactly one variable has that name, ignoring case.
                    if (service.HasVariable("NeedEnterPhoneNumber", true.ToString()))
                    {
                        page = "Generic/PhoneEnter";
                        service["RequireProcessingAgreement"] = true;
                        service["phone_property_override"] = "payer_phone_number";
                        service.Variables.Remove(service.Variables.Single(x => string.Equals(x.Name, "NeedEnterPhoneNumber", StringComparison.InvariantCultureIgnoreCase)));
                    }
                    break;

                case "Communal/CommunalTextAccountEnter":
                case "Communal/CommunalAccountEnter":
                    // Checks run in order and the select-value template wins. Both of the other
                    // flags lead to the items list.
                    if (service.HasVariable("communal_select_value_page_template"))
                    {
                        page = "Communal/SelectValuePage";
                    }
                    else if (service.HasVariable("ValidationForCommunalChangeService"))
                    {
                        page = "Communal/CommunalItemsList";
                    }
                    else if (service.HasVariable("communal_template"))
                    {
                        page = "Communal/CommunalItemsList";
                    }
                    break;

                default:
                    // Only unknown entry pages reach the variable-based checks below.
                    isKnownEntryPage = false;
                    break;
            }

            if (!isKnownEntryPage)
            {
                // The first variable found decides the page, and later checks are skipped.
                if (service.HasVariable("counters_input_xml"))
                {
                    page = "Gioc/DataEnter";
                }
                else if (service.HasNotNullVariable("utilities_input_xml") && !string.IsNullOrEmpty(service["utilities_input_xml"].ToString()))
                {
                    page = "Utilities/CounterList";
                }
                else if (service.HasNotNullVariable("orders"))
                {
                    page = "MiddlewarePages/OrdersList";
                }
                else if (service.HasNotNullVariable("orders_products"))
                {
                    page = "MiddlewarePages/OrdersProductsList";
                }
                else if (service.HasNotNullVariable("amountenter"))
                {
                    bool amountEnter;
                    // When amountenter is present but false or not a bool, the page stays empty,
                    // because the else-if chain already matched this branch.
                    if (bool.TryParse(service["amountenter"].ToString(), out amountEnter))
                    {
                        if (amountEnter)
                        {
                            page = "MiddlewarePages/ServiceMoneyAmountEnter";
                        }
                    }
                }
                else if (service.HasVariable("sms_data"))
                {
                    page = "SmsConfirmPage/SmsConfirmPage";
                }
                else if (service.HasVariable("need_confirm_phone"))
                {
                    page = "PhoneConfirmPage/PhoneConfirmPage";
                }
                else if (service.HasVariable("counters_list"))
                {
                    page = "MultiplyServices/CountersValidationInfo";
                }
                else if (service.HasVariable("familnyj_payment_amount"))
                {
                    page = "MultiplyServices/FamilnyjBalanceValidationInfo";
                }
                else if (service.HasVariable("familnyj_message"))
                {
                    page = "MultiplyServices/FamilnyjValidationInfo";
                }
                else
                {
                    if (service.HasVariable("need_to_open_payment_template_page"))
                    {
                        // The template page is used when a template exists in the service
                        // dictionary or in the service's normal or reserve variables. The flag is
                        // moved to the reserve so the page is offered once, and the method returns
                        // at once.
                        if (!string.IsNullOrEmpty(ServiceDictionary.GetValue<string>("Template")) ||
                            service.Variables.HasVariable("payment_template") ||
                            service.Variables.HasReservVariable("payment_template"))
                        {
                            page = "PaymentTemplate/UserEnter";
                            service.Variables.MoveToReserv("need_to_open_payment_template_page");
                            return page;
                        }
                    }
                    if (service.HasVariable("communal_select_value_page_template"))
                    {
                        page = "Communal/SelectValuePage";
                    }
                    else if (service.HasVariable("communal_template"))
                    {
                        // Communal data that has not been validated is dropped from the current
                        // item, so the items list starts fresh. This clears CurrentItem even when
                        // another service was passed in.
                        if (!service.HasNotNullVariable("CommunalValidated"))
                        {
                            ClientServiceManager.CurrentItem.CommunalInfoContext = null;
                        }

                        page = "Communal/CommunalItemsList";
                    }
                }
            }
            return page;
        }

        public string GetPreviousPage(IClientService service)
        {
            var page = string.Empty;
            // Reads the current item only. It returns the IBAN entry page for the BNK flow once an
            // iban or dest_okpo value exists, and an empty string otherwise.
            if (ClientServiceManager.CurrentItem.EntryPage == "BNK/UserEnter")
            {
                if (!string.IsNullOrEmpty(ClientServiceManager.CurrentItem["iban"]?.ToString()) ||
                    !string.IsNullOrEmpty(ClientServiceManager.CurrentItem["dest_okpo"]?.ToString()))
                {
                    page = "BNK/IbanEnterPage";
                }
            }

            return page;
        }

        public int[] AvailablePaymentMethods
        {
            get
            {
                var clientServices = ClientServiceManager.ClientServices;
                // If any listed service has no method list, the result is empty, which LoadService
                // treats as a fatal logic error.
                if (clientServices.Any(o => o.AvailablePaymentMethods == null))
                {
                    return new int[0];
                }

                // Starts from the current item's methods and intersects them with each listed
                // service's. For example, {1,2,3} with {2,3} and {3,4} gives {3}. With no listed
                // services, the result is the current item's list.
                return
                    clientServices.Aggregate(ClientServiceManager.CurrentItem.AvailablePaymentMethods,
                        (current, clientService) => current.Intersect(clientService.AvailablePaymentMethods)).ToArray();
            }

        }

        public string VarsForAnalyticsStr
        {
            get
            {
                // An empty dictionary gives an empty string rather than a bare separator.
                if (!VarsForAnalytics.Any())
                {
                    return string.Empty;
                }

                var result = new StringBuilder();

                foreach (var v in VarsForAnalytics)
                {
                    // Each pair is written as key=value followed by ";". Only values are escaped,
                    // with ";" as %3B and "=" as %3D. For example, tel_number "a=b" becomes
                    // "tel_number=a%3Db;".
                    result.Append(v.Key + "=" + v.Value.Replace(";", "%3B").Replace("=", "%3D") + ";");
                }

                return result.ToString();
            }
        }

        public void UpdateVarsForAnalytics()
        {

            var analyticsVars = new List<string>()
            {
                "fin_tel_number",
                "tel_number"
            };

            // A pay id of 0 is skipped. A non-zero id is stored both for analytics and as
            // LatestPayId.
            var serviceMainPayId = ClientServiceManager.CurrentItem.GetServiceMainPayId();
            if (serviceMainPayId!=0)
            {
                VarsForAnalytics.AddWithReplace("pay_id", serviceMainPayId.ToString());
                _latestPayId = serviceMainPayId;
            }

            // Phone values found in any variable are trimmed by ValueFormatter before storage.
            // Entries replace earlier ones with the same key and are removed only by
            // ClearVarsForAnalytics; the private Clear does not touch them.
            foreach (var varName in analyticsVars)
            {
                var elementValue = AllVariables.ValueFor<string>(varName);
                if (elementValue != null)
                {
                    VarsForAnalytics.AddWithReplace(varName, ValueFormatter.Trim(varName, elementValue));
                }
            }
        }

        public void ClearVarsForAnalytics()
        {
            VarsForAnalytics.Clear();
        }

        /// <summary> Id последнего сервиса </summary>
        public int LatestServiceID
        {
            // Captured by the private Clear from CurrentServiceID just before the service list is
            // cleared. It therefore keeps the last service across resets.
            get { return _lastServiceId; }
        }

        /// <summary> Id последней оплаты </summary>
        public long LatestPayId
        {
            // Updated only by UpdateVarsForAnalytics when the current item has a non-zero main pay
            // id.
            get { return _latestPayId; }
        }

        /// <summary> Строка параметров для аналитики </summary>

        public Dictionary<string, string> VarsForAnalytics { get; } = new Dictionary<string, string>();

        /// <summary>
        /// Reset to null by the private Clear.
        /// </summary>
        public ClientCnsButtons ClientCnsButtons { get; set; }

        public void CheckServicesForClientConfirmation()
        {
            // Only when no service has client_confirmed set to "1" are change services that asked
            // for confirmation removed.
            if (ClientServiceManager.ClientServices.All(x => x.Variables.ValueFor<string>("client_confirmed") != "1"))
            {
                var services = ClientServiceManager.ClientServices.Where(x => x.Variables.ValueFor<string>("need_confirm_client") == "1"
                && x.PaymentSource == PaymentSource.ChangeService).ToList();
                if (services is null)
                {
                    return;
                }

                services.Foreach(x =>
                {
                    Logger.InfoFormat("Видалення сервісу на здачу #{0} ({1}), ClientConfirmed = false.",
                        x.ServiceId, x.Service.Name);
                    ClientServiceManager.RemoveVariable(x);
                });

                if (services != null)
                {
                    // If multi-service mode was not recorded as a variable and one service is
                    // left, the context goes back to single-service mode.
                    if (!AllVariables.HasNotNullVariable("IsMultiService"))
                    {
                        if (ClientServiceManager.ClientServices.Count == 1)
                            IsMultiService = false;
                    }
                }
            }
        }


        #endregion

        #region Private Class Properties

        /// <summary>
        /// Owned by this context. PayMethod reads the NCP method while this context is active, and
        /// both Clear methods reset it.
        /// </summary>
        private readonly NCPContext _ncpContext = new NCPContext();
        /// <summary>
        /// Unlike the other dependencies, this is resolved when the object is built. It is used
        /// only for the OnlyOneBillForChange kiosk property.
        /// </summary>
        private IDBKioskData _kioskData = DependencyManager.Resolve<IDBKioskData>();
        /// <summary>
        /// Starts as direct payment and is reset to it by the private Clear through PayMethod.
        /// </summary>
        private int _payMethodId = PaymentMethod.DirectPayment.GetId();
        private IClientServiceManager _clientServiceManager;
        private IPaymentsReceiver _paymentsReceiver;
        private IUIManager _uiManager;
        private IServiceParametersProvider _serviceParametersProvider;
        private IDBServiceManager _dbServiceManager;
        private IDBKioskLockManager _kioskLockManager;
        private IDBDispenserManager _dispenserManager;
        private IStatisticAccounter _statisticAccounter;
        private IRequisitesValidator _requisitesValidator;
        /// <summary>
        /// Static, so one resolved dictionary is shared by every instance.
        /// </summary>
        private static IServiceDictionary _serviceDictionary;
        private IRefundContext _refundContext;
        private int _lastServiceId;
        private long _latestPayId;
        /// <summary>
        /// A missing validator gives 1, and so does any state other than IsBusy, Paused or Idling.
        /// The BIN lookups pass this value through.
        /// </summary>
        public int WithoutPayMethod
        {
            get
            {
                if (CashValidator != null)
                {
                    var state = CashValidator.CurrentState;
                    if (state == ValidatorState.IsBusy || state == ValidatorState.Paused || state == ValidatorState.Idling)
                    {
                        return 0;
                    }
                }
                return 1;
            }
        }
        private bool? _onlyOneBillForChange;

        private bool OnlyOneBillForChange
        {
            get
            {
                // Read from kiosk data on first use and cached for the life of the object. Only
                // the text "1" counts as true.
                return (_onlyOneBillForChange ?? (_onlyOneBillForChange = _kioskData.GetKioskProperty(KioskPropertyKeys.OnlyOneBillForChange)=="1")).Value;
            }
        }

        /// <summary> Контекст сервиса </summary>
        public static IServiceDictionary ServiceDictionary { get { return _serviceDictionary ?? (_serviceDictionary = DependencyManager.Resolve<IServiceDictionary>()); } }

        public IRefundContext RefundContext
        {
            // Resolved on first use. The private Clear calls Clear on it when it is not null.
            get { return _refundContext ?? (_refundContext = DependencyManager.Resolve<IRefundContext>()); }
        }

        public int CurrentServiceID
        {
            get
            {
                // Gives 0 when the manager has no current item.
                var currentService = ClientServiceManager.CurrentItem;

                if (currentService != null)
                {
                    return currentService.ServiceId;
                }

                return 0;
            }
        }

        public ServiceStatus CurrentServiceStatus
        {
            // A current item without Service info is checked under service id 0 by
            // GetServiceStatus.
            get { return GetServiceStatus(ClientServiceManager.CurrentItem.Service); }
        }

        public INCPContext NCPContext
        {
            get { return _ncpContext; }
        }

        public int PayMethod
        {
            // While the NCP context is active, its method wins over the locally stored one.
            get { return NCPContext.IsContextActive ? NCPContext.PayMethod : _payMethodId; }
            set
            {
                // Writes to the NCP context and the local field, then stamps the method on every
                // service currently in the list.
                _ncpContext.PayMethod = value;
                _payMethodId = value;
                foreach (var service in ClientServiceManager.ClientServices)
                {
                    // Запись в лист сервиса его метода оплаты
                    service.PaymentMethod = value;
                }
            }
        }

        /// <summary>
        /// Validator states in which AddChangeServiceInternal does not send StackBill.
        /// </summary>
        private readonly ValidatorState[] _notAllowStackBillSates = { ValidatorState.IsBusy, ValidatorState.BillReturned, ValidatorState.Rejecting, ValidatorState.Returning, ValidatorState.Paused };

        public int PayMethodType
        {
            // Gives 0 when no type is known for the current method.
            get { return PaymentMethodExtensions.PayMethodType(PayMethod).GetValueOrDefault(); }
        }

        public void EnsureCorrectPaymentMethod()
        {
            // For a cash method, the NCP context is cleared with that method.
            if (PayMethodType == PaymentMethodTypes.Cash.GetId())
            {
                _ncpContext.Clear(PayMethod);
            }

            // PayMethod is read after the clear, so the services receive whatever the getter
            // returns once the NCP context has been reset.
            var payMethod = PayMethod;
            foreach (var clientService in ClientServiceManager.ClientServices)
            {
                clientService.PaymentMethod = payMethod;
            }
        }

        /// <summary> Очистка контекста (платежа) </summary>
        public void Clear(bool inUiThread = true)
        {
            // Either queues the private reset on the UI thread at normal priority or runs it on
            // the calling thread. In both cases the receiver's important variables are then
            // cleared on a background thread.
            if (inUiThread)
            {
                Run.OnUiThread(this, Clear, DispatcherPriority.Normal);
            }
            else
            {
                Clear();
            }

            Run.OnBackgroundThread(()=>PaymentsReceiver.ClearAllImportantVars());
        }

        /// <summary> Очистка контекста (платежа) </summary>
        private void Clear()
        {
            //Не надо добавлять сюда удаление ServiceDictionary.Clear();
            IsClientConfirmed = false;
            // Must run before ClientServiceManager.Clear, or the current service id would already
            // be gone.
            _lastServiceId = CurrentServiceID;
            // Если Несколько сервисов были добавлены на оплату, то необходимо привести в нормальный режим ввода реквизитов
            IsMultiService = false;
            IsMultiService = IsBatchContext = false;
            IsAddTemplate = false;
            _ncpContext.Clear();
            Logger.Info("Очистка листа всех сервисов");
            ClientServiceManager.Clear();
            VerificationInfo = null;
            ClientCnsButtons = null;
            // Set after the manager is cleared, so the setter loop only touches services that are
            // still listed.
            PayMethod = PaymentMethod.DirectPayment.GetId();
            IsPaymentPaused = false;
            OverrideUids.Variables.Clear();
            OverrideUiText.Variables.Clear();
            RefundContext?.Clear();
            PaymentsReceiver.InWaitClosePayments = false;
        }

        /// <summary>Очистка контекста, если нужно чтобы открылись все блокировки</summary>
        /// <param name="inUiThread">Очистить в UI потоке или нет</param>
        public void ClearContext(bool inUiThread = true)
        {
            // Does everything Clear does, then closes all kiosk locks and logs how many were open.
            Clear(inUiThread);
            var closedLocksCount = KioskLockManager.CloseAllKioskLocks();
            if (closedLocksCount > 0)
            {
                Logger.InfoFormat("Закрыто {0} ранее открытых блокировок", closedLocksCount);
            }
        }

        /// <summary> Очистка контекст НЦП  </summary>
        public void ClearNcpContext()
        {
            // Resets only the NCP context; services and other state are kept.
            _ncpContext.Clear();
        }

        /// <summary> Очистка начального состояния сервиса </summary>
        public void ClearLastServiceValidation()
        {
            // Same effect as InvalidateLastService: LastItem is marked invalid for a later
            // RemoveInvalidServices.
            Logger.InfoFormat("Установка состояния последнего сервиса в не валиден");
            var client = ClientServiceManager.LastItem;
            if (client == null)
            {
                Logger.Warn("Список сервисов пуст !");
                return;
            }

            client.IsValid = false;
        }

        /// <summary> Очистка состояния сервиса </summary>
        public void ClearLastServiceVariables()
        {
            // Acts on CurrentItem, not LastItem.
            ClientServiceManager.CurrentItem.ClearVariables();
        }

        /// <summary> Обновить оверрайды UIds </summary>
        public void UpdateOverrideUids(Dictionary<string, string> uids)
        {
            // A null dictionary changes nothing. Existing keys not in the input are kept, and a
            // key is written only when missing or different.
            if (uids == null) return;

            foreach (var pair in uids)
            {
                if (!OverrideUids.HasVariable(pair.Key) || OverrideUids.ValueFor<string>(pair.Key) != pair.Value)
                {
                    OverrideUids[pair.Key] = pair.Value;
                }
            }
        }

        /// <summary> Обновить значения для зависимых текстов на окнах </summary>
        public void UpdateOverrideUiText(Dictionary<string, string> values)
        {
            // Emptied before the null check, so a null argument leaves no UI text overrides at
            // all.
            OverrideUiText.Variables.Clear();

            if (values == null) return;

            foreach (var pair in values)
            {
                if (!OverrideUiText.HasVariable(pair.Key) || OverrideUiText.ValueFor<string>(pair.Key) != pair.Value)
                {
                    OverrideUiText[pair.Key] = pair.Value;
                }
            }
        }
        /// <summary>
        /// Rebuilds the overrides from a service, defaulting to the current item. Each entry of
        /// OverridableDataKeys maps a UI key to a service variable name, and a value that is not a
        /// string becomes null.
        /// </summary>
        public void UpdateOverrideUiText(IClientService service = null)
        {
            OverrideUiText.Variables.Clear();

            service = service ?? ClientServiceManager.CurrentItem;

            foreach (var key in OverrideUiTextKeys.OverridableDataKeys)
            {
                var value = service[key.Value] as string;
                if (!OverrideUiText.HasVariable(key.Key) || OverrideUiText.ValueFor<string>(key.Key) != value)
                {
                    OverrideUiText[key.Key] = value;
                }
            }
        }

        #endregion

        private void SetCurrentService(ServiceInfo info)
        {
            // The service is set on the current item first. EntryPage changes only when the
            // EntryPage parameter exists; otherwise the previous entry page stays. Listeners are
            // notified last.
            ClientServiceManager.CurrentItem.Service = info;

            var serviceId = info.Service.ServiceID;
            // Заполняем страницу перехода только перед переходом.
            var entryPage = ServiceParametersProvider.GetValue<string>(serviceId, "EntryPage");
            if (entryPage != null)
                ClientServiceManager.CurrentItem.EntryPage = entryPage;
            ClientServiceManager.NotifyCurrentServiceChanged();
        }

        /// <summary> Загружает страницу верификации FinTel с прерыванием валидации (IsPaymentPaused = true, PaymentReceiver.PauseReceive()) </summary>
        public  void LoadFinTelVerificationPage()
        {
            // The flag and the receiver are both paused before the verification page loads, so no
            // cash is taken while it is shown.
            IsPaymentPaused = true;
            PaymentsReceiver.PauseReceive();
            UIManager.LoadFinTelVerificationPage(true);
        }
    }
}
