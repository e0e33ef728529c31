/*
 * Checks a client service's payment details, either locally or by sending them to a server, and
 * reports the outcome through events. BeginValidate runs the single-service flow on a background
 * thread. There, ValidationThreadProcess decides whether a server check is needed, Validate builds
 * the request and consults a request cache, and ValidateInternal calls the server with retries.
 * Results are posted back through an AsyncOperation to the context captured at construction, where
 * PaymentReceiverValidationCompleted copies returned variables onto the service and applies
 * service, limit, commission and verification overrides. ValidateServices and ValidateAll instead
 * check several services synchronously. The runs share an in-progress flag, the last status and a
 * reset event that the finished callback waits on for up to ten seconds.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using Interfaces;
using Interfaces.DB;
using Interfaces.DB.Enums;
using Interfaces.Network.Clients;
using Interfaces.PaymentReceiver;
using Interfaces.UI;
using Garvifen.BusinessObjects.Exceptions;
using Garvifen.BusinessObjects.NonCashPayments;
using Garvifen.BusinessObjects.PR;
using Garvifen.BusinessObjects.Payments;
using Garvifen.BusinessObjects.Statistic;
using Garvifen.BusinessObjects.Validation;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.ClientCns;
using Garvifen.BusinessObjects.GenericPageProperties;
using Garvifen.BusinessObjects.Service;
using Garvifen.TerminalServer.PaymentsService;
using Utilities;
using Interfaces.RequisitesValidation;
using log4net;
using Utilities.ExtensionHelpers;
using SettingsConfig;
using System.ServiceModel;
using Interfaces.Statistic;
using Interfaces.ClientService;
using Interfaces.Language;
using Interfaces.Event;
using Interfaces.Modules;

namespace PaymentModules
{
    internal class RequisitesValidator : IRequisitesValidator
    {
        /// <summary>
        /// Captures the synchronization context that is current when the validator is constructed.
        /// Every Post below runs its callback there, or on thread-pool threads when there was none.
        /// Event subscribers are therefore not called on the validation thread.
        /// </summary>
        private readonly AsyncOperation _asyncOperation = AsyncOperationManager.CreateOperation(null);
        private IClientServiceManager _clientServiceManager;
        private IClientServiceContext _clientServiceContext;
        private IDBKioskLockManager _kioskLockManager;
        private ILanguageContext _languageContext;
        private IPaymentsReceiver _paymentsReceiver;
        private IPaymentsSender _paymentsSender;
        private IUIManager _uiManager;
        private IConnectionManager _connectionManager;
        private IStatisticAccounter _statisticAccounter;
        private IDBRequestCacheManager _cacheManager;
        private readonly SendOrPostCallback _validationStartedCallback;
        private readonly SendOrPostCallback _validationCompletedCallback;
        private readonly SendOrPostCallback _validationFailedCallback;
        private readonly SendOrPostCallback _advertisementValidationCallback;
        private readonly SendOrPostCallback _validationFinishedCallback;
        /// <summary>
        /// The last status, recorded by OnValidationChanged. It is cleared at the start of each run
        /// and read by the finished callback, which falls back to FailedPending when it is still
        /// null.
        /// </summary>
        private ValidationStatus? _validationStatus;
        /// <summary>
        /// Reset at the start of each run and signalled by OnValidationChanged. The finished
        /// callback waits on it, so ValidationFinished follows the status change when one arrives
        /// within ten seconds.
        /// </summary>
        private ManualResetEvent _validationEndEvent = new ManualResetEvent(false);
        /// <summary>
        /// These dependencies are resolved when the validator is constructed, unlike the services
        /// below, which are resolved on first use.
        /// </summary>
        private readonly IDBEventManager _eventManager = DependencyManager.Resolve<IDBEventManager>();
        private readonly Settings _settings = DependencyManager.Resolve<SettingsManager>().Settings;
        protected readonly ILog Logger = LogManager.GetLogger("RequisitesValidator");
        /// <summary>
        /// Variables with these names are removed from the service before each server request in
        /// Validate. A value left by an earlier answer therefore does not remain while the new
        /// request is pending.
        /// </summary>
        protected HashSet<string> FieldsToClearBeforeValidation = new HashSet<string>()
        {
            "validate_message"
        };
        private readonly IDBServiceManager _serviceInfoProvider = DependencyManager.Resolve<IDBServiceManager>();
        private IDBKioskData kioskData;

        public RequisitesValidator()
        {
            // Each callback is bound once, so every Post reuses the same delegate.
            // _validationFinishedCallback binds the overload that takes an object, not the
            // parameterless ValidationFinishedCallback; the two do different work.
            _validationStartedCallback = ValidationStartedCallback;
            _validationCompletedCallback = ValidationCompletedCallback;
            _validationFailedCallback = ValidationFailedCallback;
            _advertisementValidationCallback = AdvertisementValidationCallback;
            _validationFinishedCallback = ValidationFinishedCallback;
        }

        #region Events

        public event EventHandler ValidationStarted;
        public event EventHandler<ValidationEventArgs> ValidationCompleted;
        public event EventHandler<ValidationEventArgs> ValidationFailed;
        public event EventHandler<ValidationEventArgs> AdvertisementValidation;
        public event EventHandler<RequisiteValidationArgs> ValidationChanged;
        public event EventHandler<RequisiteValidationArgs> ValidationFinished;

        #endregion

        public ValidationParam CurrentValidationData { get; protected set; }

        /// <summary>
        /// Each of these properties resolves its service from DependencyManager on first read and
        /// keeps it in the backing field for later reads.
        /// </summary>
        protected IClientServiceManager ClientServiceManager => _clientServiceManager ??
                                                                (_clientServiceManager =
                                                                    DependencyManager.Resolve<IClientServiceManager>());

        protected IClientServiceContext ClientServiceContext => _clientServiceContext ?? (_clientServiceContext = DependencyManager.Resolve<IClientServiceContext>());

        protected IDBKioskLockManager KioskLockManager => _kioskLockManager ?? (_kioskLockManager = DependencyManager.Resolve<IDBKioskLockManager>());

        protected ILanguageContext LanguageContext => _languageContext ?? (_languageContext = DependencyManager.Resolve<ILanguageContext>());

        protected IPaymentsReceiver PaymentsReceiver => _paymentsReceiver ?? (_paymentsReceiver = DependencyManager.Resolve<IPaymentsReceiver>());

        protected IPaymentsSender PaymentsSender => _paymentsSender ?? (_paymentsSender = DependencyManager.Resolve<IPaymentsSender>());

        protected IUIManager UIManager => _uiManager ?? (_uiManager = DependencyManager.Resolve<IUIManager>());
        
        public IConnectionManager ConnectionManager => _connectionManager ?? (_connectionManager = DependencyManager.Resolve<IConnectionManager>());

        public IStatisticAccounter StatisticAccounter => _statisticAccounter ?? (_statisticAccounter = DependencyManager.Resolve<IStatisticAccounter>());

        /// <summary>
        /// Guards only the check-and-set of _validationInProgress in BeginValidate.
        /// </summary>
        readonly object _locker = new object();
        /// <summary>
        /// The thread of the current run. Abort uses it, and it is replaced on each BeginValidate
        /// call that gets past the in-progress check.
        /// </summary>
        Thread _validationThread;
        private IDBKioskData KioskData => kioskData ?? (kioskData = DependencyManager.Resolve<IDBKioskData>());

        public bool ValidationInProgress
        {
            // CompareExchange with 0 and 0 writes 0 only when the value is already 0, so it never
            // changes the flag and acts as an atomic read. A result of 1 means a run is in
            // progress.
            get
            {
                // Chtobu ne ubit' performance volatile boolean'om
                return Interlocked.CompareExchange(ref _validationInProgress, 0, 0) == 1;
            }
        }

        /// <summary>
        /// Holds 0 or 1. It is set to 1 under _locker in BeginValidate and returned to 0 by the
        /// parameterless ValidationFinishedCallback.
        /// </summary>
        private int _validationInProgress;

        /// <summary>
        /// Static, so the first read by any instance fixes the value for the life of the process.
        /// </summary>
        private static bool? _enableUrlEnumerationOnValidation;
        public bool EnableUrlEnumerationOnValidation
        {
            get
            {
                if (_enableUrlEnumerationOnValidation != null)
                    return (bool)_enableUrlEnumerationOnValidation;

                // Only the exact string "0" disables enumeration; any other returned value enables
                // it.
                _enableUrlEnumerationOnValidation =
                    KioskData.GetKioskProperty(KioskPropertyKeys.ENABLE_URL_ENUMERATION_ON_VALIDATION) != "0";

                return (bool)_enableUrlEnumerationOnValidation;
            }
        }

        /// <summary>
        /// A static cache of the kiosk property, fixed on first read like the one above, with 0
        /// passed as the default.
        /// </summary>
        private static int? _revalidateAllServices;
        public int RevalidateAllServices
        {
            get
            {
                if (_revalidateAllServices != null)
                    return (int)_revalidateAllServices;

                _revalidateAllServices =
                    KioskData.GetKioskProperty(KioskPropertyKeys.REVALIDATE_ALL_SERVICES).GetValueOrDefault<int>(0);

                return (int)_revalidateAllServices;
            }
        }

        /// <summary>
        /// Прерывание валидации
        /// </summary>
        public void Abort()
        {
            try
            {
                // Only a run marked in progress is aborted. The thread's handler in BeginValidate
                // catches ThreadAbortException and calls ResetAbort. The parameterless
                // ValidationFinishedCallback then clears the flag and returns the receiver from
                // Collecting to Enabled. Any exception here is logged, not rethrown.
                if (ValidationInProgress)
                {
                    _validationThread.Abort();
                    ValidationFinishedCallback();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Ошибка при прерывании валидации", ex);
            }
        }

        /// <summary>
        /// Необходимо-ли проверять реквизиты через сервер
        /// </summary>
        public bool NeedOnlineValidation
        {
            get
            {
                // Reads the service id from LastItem, so the answer follows the last client
                // service in the manager. Each read also writes a log line.
                int serviceId = ClientServiceManager.LastItem.ServiceId;
                bool needValidation = _serviceInfoProvider.IsOnlineValidated(serviceId);
                Logger.InfoFormat("Сервис #{0}. Проверка реквизитов онлайн {1}.", serviceId, needValidation ? "включена" : "выключена");
                return needValidation;
            }
        }

        public void ValidationThreadProcess(ValidationParam validationParam)
        {
            Logger.Debug("Валидация запущена");
            // Clearing the status and resetting the event first makes this run's finished callback
            // wait for a status raised by this run, not one left over from a previous run.
            _validationStatus = null;
            _validationEndEvent.Reset();

            // With no parameters, a ValidateAccount request in the current UI culture is used.
            // That request type is one that lets UpdateServiceValidationState change IsValid.
            validationParam = validationParam ?? new ValidationParam()
            {
                CurrentLanguage = LanguageContext.Culture.Name,
                RequestType = "ValidateAccount"
            };

            PaymentsReceiver.UnsuccessfulTries = null;

            try
            {
                // A server check runs when the service is configured for online validation, or
                // when the request type is in RequiredValidationRequestTypes. The second case
                // forces a server call even for services without online validation.
                if (NeedOnlineValidation || ValidationRequestTypes.RequiredValidationRequestTypes.Contains(validationParam.RequestType))
                {
                    Logger.Debug("Необходима онлайн проверка реквизитов");
                    IClientService clientService = ClientServiceManager.CurrentItem;

                    //чистимо поточний оверрайд сервісу.
                    clientService.OverrideService = null;

                    // A lock id of 0 means the service has no lock yet. SetNewKioskLock creates
                    // and registers one here because Validate sends KioskLockId with the request.
                    if (clientService.KioskLockId == 0)
                    {
                        Logger.Debug("Создание lockId");
                        SetNewKioskLock();
                        Logger.DebugFormat("lockId создан, {0}", clientService.KioskLockId);
                    }

                    if (validationParam.ShowValidationScreen)
                    {
                        UIManager.ShowValidationWindow();
                    }
                    // Runs the server request synchronously on this thread, and results are posted
                    // from inside it. A missing service id throws into the catch below.
                    BeginValidateCurrentItem(validationParam);
                }
                else
                {
                    // Without a server check, the service is marked valid and Success is reported
                    // directly. The advertisement callback receives null arguments on this path.
                    UpdateServiceValidationState(validationParam, state: true);
                    _asyncOperation.Post(o => OnValidationChanged(ValidationStatus.Success, validationParam), null);

                    _asyncOperation.Post(_advertisementValidationCallback, null);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
                // For request types in RequiredValidationRequestTypes, the service's IsValid flag
                // is left unchanged; PaymentReceiverValidationFailed applies the same rule.
                if (!ValidationRequestTypes.RequiredValidationRequestTypes.Contains(validationParam.RequestType))
                {
                    IsLastServiceValid = false;
                }

                _asyncOperation.Post(o => OnValidationChanged(ValidationStatus.FailedPending, validationParam, ex.Message), null);

                _asyncOperation.Post(_advertisementValidationCallback, null);
            }
            finally
            {
                // The in-progress flag is cleared on this thread before the posted callbacks run,
                // so BeginValidate can start another run while subscribers are still handling this
                // one. The finished callback is posted last, after any results posted above.
                ValidationFinishedCallback();

                _asyncOperation.Post(_validationFinishedCallback, validationParam);
            }
        }

        private void UpdateServiceValidationState(ValidationParam validationParameters, bool state = true)
        {
            // В идеале, проверка реквизитов через confirm_phone_number и т.п. на это не влияет
            // В идеале, сервис валидации не должен апдейтить состояние сервиса. Однако пока это так.
            if (validationParameters.RequestType == "ValidateAccount" || validationParameters.OverrideServiceState)
                IsLastServiceValid = state;
        }

        public void BeginValidate(ValidationParam validationParam = null)
        {
            // Returns at once, with no event and the in-progress flag untouched, when
            // CheckVerificationRequired reports that verification is still needed.
            if(ClientServiceManager.CheckVerificationRequired())
                return;

            var serv = ClientServiceManager.CurrentItem;
            // Runs only when the service forbids duplicate payments. Another service in the same
            // group counts as a duplicate when each of its variables named among the current
            // service's checked variables has the same string value. For example, if both services
            // hold account "123", a message is shown and no run starts. A service holding none of
            // those names also matches, since All over no items is true.
            if (serv?.Service?.Service?.AllowDuplicatesPayments == false)
            {
                var variablesToCheck = serv.DetailsForCheckingDuplicates;
                var sevUserVars = ClientServiceManager.CurrentItem.Variables.Where(x => variablesToCheck.Contains(x.Name));
                if (ClientServiceManager.ClientServices.Where(x => x.ServiceGroupId == serv.ServiceGroupId && x != serv).Any(s => s.Variables.Where(x=> sevUserVars.HasVariable(x.Name)).All(p => sevUserVars.Any(v => v.Name == p.Name && v.Value.ToString() == p.Value.ToString()))))
                {
                    Logger.Debug("Сервіс із даними реквізитами вже додано.");
                    UIManager.ShowInfoMessageBox(2366);
                    return;
                }
            }

            //Перевірка на наявність категорії.
            if(!ClientServiceManager.CheckCountCommonCategoryLimit(out string errorMessage))
            {
                UIManager.ShowInfoMessageBox(errorMessage);
                return;
            }

            // The check and the set happen under _locker, so two callers cannot both start a
            // thread. The Interlocked write pairs with the atomic read in ValidationInProgress.
            lock (_locker)
            {
                if (_validationInProgress != 0)
                {
                    Logger.Debug("Валидация уже запущена");
                    return;
                }

                Interlocked.Exchange(ref _validationInProgress, 1);
            }


            // A background thread does not keep the process alive. ThreadAbortException from Abort
            // is reset here, so the thread ends quietly instead of the abort being rethrown at the
            // end of the handler.
            _validationThread = new Thread(() =>
            {
                try
                {
                    ValidationThreadProcess(validationParam);
                }
                catch (ThreadAbortException)
                {
                    Thread.ResetAbort();
                    Logger.Debug("Валідація перервана (Abort), завершення потоку.");
                }
            })
            { IsBackground = true };
            _validationThread.Start();
        }


        
        /// <summary>
        /// Returns the payment receiver from Collecting, set by the started callback, to Enabled,
        /// and clears the in-progress flag; other receiver states are left as they are. It is
        /// called from the finally block of ValidationThreadProcess and from Abort.
        /// </summary>
        private void ValidationFinishedCallback()
        {
            if (PaymentsReceiver.State == PrState.Collecting)
            {
                var prevState = PaymentsReceiver.State;
                PaymentsReceiver.SetState(PrState.Enabled);
                Logger.DebugFormat("Сброс состояния модуля {0} => {1}", prevState, PaymentsReceiver.State);
            }

            Interlocked.Exchange(ref _validationInProgress, 0);

            Logger.Debug("Валидация завершена");
        }

        #region kiosk lock

        /// <summary>
        /// Any existing lock is first marked for closing. Then a new unique id derived from the
        /// terminal id is stored on the service and inserted. If the insert fails, the error is
        /// only logged and the service keeps the new id. When DoNotCloseKioskLock is "True", the
        /// old id is not marked and is simply overwritten.
        /// </summary>
        public void SetNewKioskLock(IClientService serviceVariable = null)
        {
            CloseKioskLock(serviceVariable);
            serviceVariable = serviceVariable ?? ClientServiceManager.CurrentItem;

            serviceVariable.KioskLockId = DispatcherCommon.GetUniqueId(Garvifen.Terminal.Modules.Certificates.TerminalID);
            try
            {
                KioskLockManager.InsertKioskLock(serviceVariable.KioskLockId, serviceVariable.ServiceId);
            }
            catch (Exception e)
            {
                Logger.Error(e.Message, e);
            }
        }

        public void CloseKioskLock(IClientService serviceVariable = null)
        {
            serviceVariable = serviceVariable ?? ClientServiceManager.CurrentItem;
            // true.ToString() gives "True", so the check matches that text. When the variable is
            // present, the lock stays open and its id is kept on the service.
            if (!ClientServiceContext.AllVariables.HasVariable("DoNotCloseKioskLock", true.ToString()))
            {
                if (serviceVariable.KioskLockId != 0)
                {
                    // This only marks the lock for closing. The id is then cleared, so the next
                    // validation that checks for 0 creates a fresh lock.
                    KioskLockManager.MarkKioskLockNeedToClose(serviceVariable.KioskLockId);

                    serviceVariable.KioskLockId = 0;
                }
            }
        }

        /// <summary>
        /// Works like the other overload, but also clears PayId when closePayId is set and a lock
        /// was actually closed. With DoNotCloseKioskLock set or no lock present, PayId is kept.
        /// </summary>
        public void CloseKioskLock(bool closePayId, IClientService serviceVariable = null)
        {
            serviceVariable = serviceVariable ?? ClientServiceManager.CurrentItem;
            if (!ClientServiceContext.AllVariables.HasVariable("DoNotCloseKioskLock", true.ToString()))
            {
                if (serviceVariable.KioskLockId != 0)
                {
                    KioskLockManager.MarkKioskLockNeedToClose(serviceVariable.KioskLockId);

                    serviceVariable.KioskLockId = 0;
                    if (closePayId)
                        serviceVariable.PayId = 0;
                }
            }
        }

        #endregion //kiosk lock

        public bool OnlineValidationPassed(ValidationEventArgs args)
        {
            Logger.Info($"Реквизиты {(args.ValidateResult ? "прошли" : "не прошли")} проверку. ValidateResult = {args.ValidateResult}");
            return args.ValidateResult;
        }

        #region Payment Receiver Validation

        /// <summary>
        /// Used for posted failures that have no server answer. The status is FailedPending rather
        /// than Failed, and the statistic counter is given 1, where SetValidationCompletedFailed
        /// gives 2.
        /// </summary>
        private void PaymentReceiverValidationFailed(ValidationEventArgs e)
        {
            if (!ValidationRequestTypes.RequiredValidationRequestTypes.Contains(e.ValidationParameters.RequestType))
            {
                IsLastServiceValid = false;
            }
            OnValidationChanged(ValidationStatus.FailedPending, e.ValidationParameters, e.ValidateMessage);
            StatisticAccounter.Add(StatisticTypes.ValidationSeansCount, 1);
        }

        /// <summary>
        /// Write-only: it changes IsValid on ClientServiceManager.LastItem, not on the current
        /// item, and does nothing when there is no last item.
        /// </summary>
        public bool IsLastServiceValid
        {
            set
            {
                Logger.InfoFormat("IsServiceValid = {0}", value);
                IClientService lastItem = ClientServiceManager.LastItem;
                if (lastItem != null)
                {
                    lastItem.IsValid = value;
                }
            }
        }

        /// <summary>
        /// Applies a server answer to a service. Returned variables are copied first so the checks
        /// below can read them from service.Variables. On a positive answer, variables can fix the
        /// price, replace the service, change payment limits, override commissions and set
        /// verification state. result becomes false and Failed is raised when the answer is
        /// negative, the override service is unknown, or category limits fail. invokeComplete lets
        /// ValidateAll raise Success only once.
        /// </summary>
        private void PaymentReceiverValidationCompleted(ValidationEventArgs e, out bool result, IClientService clientService = null, bool invokeComplete = true)
        {
            result = true;
            // Defaults to LastItem, while the override handling below falls back to CurrentItem
            // when no service is passed.
            IClientService service = clientService ?? ClientServiceManager.LastItem;
            SetVarsFromValidation(e.Vars, service);

            if (OnlineValidationPassed(e))
            {
                UpdateServiceValidationState(e.ValidationParameters, state: true);
                var variables = service.Variables;

                // Fixed price example: 12.345 is a midpoint and rounds to even, giving 12.34,
                // while 12.355 gives 12.36. Zero, negative or null values set nothing.
                if (variables.HasVariable(ValidationDataKey.FixedPrice))
                {
                    var tmpPrice = variables.FirstOrDefault(x => x.Name == ValidationDataKey.FixedPrice).ToNullableDecimal();
                    if (tmpPrice > 0)
                    {
                        service.SetFixedPrice(Math.Round(tmpPrice.Value, 2, MidpointRounding.ToEven));
                    }
                }

                // A non-empty serv_id_override must name a service present in the terminal
                // database. Otherwise an event is logged and validation fails.
                string overrideServiceId = variables.ValueFor<string>("serv_id_override");
                if (!string.IsNullOrEmpty(overrideServiceId))
                {
                    Logger.DebugFormat("Обнаружен сервис для подмены {0}", overrideServiceId);
                    var overrideServInfo = this._serviceInfoProvider.GetServiceInfo(Convert.ToInt32(overrideServiceId));
                    if (overrideServInfo == null)
                    {
                        Logger.DebugFormat("Подменный сервис отсутствует в БД терминала");
                        _eventManager.AddToEventLog(EventSource.CnsKit, EventCode.AddingOverrideService, overrideServiceId);
                        SetValidationCompletedFailed(e);
                        result = false;
                        return;
                    }
                    else
                    {
                        var serviceToReplace = clientService?.Service ?? ClientServiceManager.CurrentItem.Service;
                        if (clientService == null)
                        {
                            ClientServiceManager.CurrentItem.OverrideService = overrideServInfo;
                        }
                        else
                        {
                            clientService.OverrideService = overrideServInfo;
                        }
                        Logger.Debug(String.Format("Cервис {0} подменен на {1}", serviceToReplace, overrideServInfo));

                        // Only the presence of this variable counts; its value is not read.
                        if (variables.HasVariable("use_base_commission_for_override_service"))
                        {
                            Logger.Debug("Увімкнено використання комісій батьківського сервісу на підміненому сервісі.");
                            (clientService ?? ClientServiceManager.CurrentItem).UseBaseCommissionForOverrideService = true;
                        }

                        variables.SetValue("serv_id_override_used", string.Empty);

                        // Category limits are checked here only when the answer carries FinMon
                        // data. A failure fails the whole validation, even though the override has
                        // already been assigned.
                        if (e.FinMonValidateArgs != null && !CheckCommonCategoryLimits(e, clientService))
                        {
                            SetValidationCompletedFailed(e);
                            result = false;
                            return;
                        }
                    }
                }

                string isVerifiedByBank = variables.ValueFor<string>("is_verified_by_bank");
                // Only the value "1" marks the service as verified. PayMax is then raised to
                // PayMaxOverride when that has a value. A pay_max_override or
                // client_pay_max_balance value further down replaces PayMax again.
                if (!string.IsNullOrEmpty(isVerifiedByBank) && isVerifiedByBank == "1")
                {
                    Logger.Info($"Сервіс {service.Service} автоматично верифіковано на сервері. Піднімаємо ліміти.");
                    service.VerificationPassed = true;

                    decimal? payMaxForOveride = service.PayMaxOverride;
                    if (payMaxForOveride.HasValue)
                    {
                        service.Service.Service.PayMax = payMaxForOveride.Value;
                    }
                }

                // A null AllowVerification leaves the earlier server decision in place.
                if (e.AllowVerification != null)
                {
                    ClientServiceManager.ServerAllowedVerification = e.AllowVerification;
                }

                string payMinOverride = variables.ValueFor<string>("pay_min_override");

                string payMaxOverrideStr = variables.ValueFor<string>("pay_max_override");
                var payMaxOverride = payMaxOverrideStr == null ? (decimal?)null : payMaxOverrideStr.ToNullableDecimal();

                var payMaxBalance = variables.ValueFor<string>("client_pay_max_balance").ToNullableDecimal();

                // Takes the smaller value when both exist, otherwise whichever one exists.
                // Example: an override of 500 and a balance of 300 give 300, an override of 500
                // alone gives 500, and neither leaves PayMax unchanged.
                decimal? newMaxPayment = (payMaxOverride.HasValue && payMaxBalance.HasValue) ? Math.Min(payMaxOverride.Value, payMaxBalance.Value) : (payMaxOverride ?? payMaxBalance);

                // pay_min_override is applied whenever it is non-empty, independently of the
                // maximum; the two are not compared with each other.
                if (!string.IsNullOrEmpty(payMinOverride))
                {
                    service.Service.Service.PayMin = payMinOverride.ToNullableDecimal();
                }

                if (newMaxPayment.HasValue)
                {
                    service.Service.Service.PayMax = newMaxPayment;
                }

                // Sets the separate limit stored as PayMaxWithoutClientConfirmation, only when the
                // variable is non-empty.
                string payMaxBalanceWithoutClientConfirmation = variables.ValueFor<string>("client_non_identified_pay_max_balance");
                if (!string.IsNullOrEmpty(payMaxBalanceWithoutClientConfirmation))
                {
                    service.PayMaxWithoutClientConfirmation = payMaxBalanceWithoutClientConfirmation.ToNullableDecimal();
                }

                // Any non-empty value other than "1" sets both the service and the shared context
                // to not confirmed.
                var isClientConfirmed = variables.ValueFor<string>("client_confirmed");
                if (!String.IsNullOrEmpty(isClientConfirmed))
                {
                    service.IsClientConfirmed = ClientServiceContext.IsClientConfirmed = isClientConfirmed == "1";
                }

                // commissions_override holds JSON for a list of Commission. A null result leaves
                // the current override in place, and malformed JSON makes the deserializer throw
                // out of this method to its caller.
                string commissionsOverride = variables.ValueFor<string>("commissions_override");
                if (!string.IsNullOrEmpty(commissionsOverride))
                {
                    var commissions = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Commission>>(commissionsOverride);
                    if (commissions != null)
                    {
                        service.Service.CommissionsOverride = commissions;
                    }
                }

                // A missing variable leaves AllowedVerificationTypeId unchanged.
                var allowedVerificationType = variables.ValueFor<string>("allowed_verification_type_id")?.ToNullableInt();
                if (allowedVerificationType != null)
                    service.AllowedVerificationTypeId = allowedVerificationType;

                // ValidateAll passes false for every service but the last, so the Success status
                // and the end event come once per batch.
                if (invokeComplete)
                    OnValidationChanged(ValidationStatus.Success, e.ValidationParameters, e.ValidateMessage);
            }
            else
            {
                SetValidationCompletedFailed(e);
                result = false;
            }
        }

        /// <summary>
        /// Writes each returned variable through the service's indexer with all its attributes; an
        /// empty collection changes nothing.
        /// </summary>
        private void SetVarsFromValidation(ICollection<Variable> variables, IClientService service = null)
        {
            IClientService resultService = service ?? ClientServiceManager.CurrentItem;
            if (variables.IsEmpty())
            {
                return;
            }

            foreach (Variable var in variables)
            {
                resultService[var.Name, var.VarType, var.SortOrder, var.KeyDislayValue, var.Uid, var.ShowOnlyOnFullDetails] = var.Value;
            }
        }

        /// <summary>
        /// Used when the server answered but the answer, or a check applied to it, is negative.
        /// IsValid is set false only for ValidateAccount requests or requests with
        /// OverrideServiceState, and Failed is raised.
        /// </summary>
        private void SetValidationCompletedFailed(ValidationEventArgs e)
        {
            UpdateServiceValidationState(e.ValidationParameters, state: false);

            OnValidationChanged(ValidationStatus.Failed, e.ValidationParameters, e.ValidateMessage);
            StatisticAccounter.Add(StatisticTypes.ValidationSeansCount, 2);
        }

        #endregion //Payment Receiver Validation

        /// <summary>
        /// A synchronous check of one service, used by the batch and direct-validation paths.
        /// validationParams stays null when the service has no online validation, and callers use
        /// that null to tell the offline path from the online one. IsValid is set from the result,
        /// and a null result, meaning the request failed, sets it false.
        /// </summary>
        private OutValidateArgs ValidateInternal(IClientService var, out ValidationParam validationParams)
        {
            validationParams = null;
            OutValidateArgs outValidateArgs;

            // Only the service setting decides here; RequiredValidationRequestTypes are not
            // consulted on this path.
            bool isNeedToValidateOnline = _serviceInfoProvider.IsOnlineValidated(var.ServiceId);

            if (isNeedToValidateOnline)
            {
                validationParams = new ValidationParam()
                {
                    CurrentLanguage = LanguageContext.Culture.Name,
                    RequestType = "ValidateAccount"
                };

                if (var.KioskLockId == 0)
                {
                    SetNewKioskLock(var);
                }

                Logger.InfoFormat("Сервіс: {0}. Платіж #{1}. Тип запиту: {2}. Реквізити: {3}", var.ServiceId, var.KioskLockId, validationParams.RequestType, var.PropsStrHidden);

                outValidateArgs = Validate(validationParams, var);
            }
            else
            {
                // Offline services get a synthetic positive answer, so callers can treat both
                // paths alike.
                outValidateArgs = new OutValidateArgs()
                {
                    ValidateResult = true
                };
            }

            if (outValidateArgs != null)
            {
                SetVarsFromValidation(outValidateArgs.Vars, var);
                var.IsValid = outValidateArgs.ValidateResult;
            }
            else
            {
                var.IsValid = false;
            }

            return outValidateArgs;
        }

        /// <summary>
        /// Discards the parameters, so callers cannot tell whether a server call was made.
        /// </summary>
        public OutValidateArgs Validate(IClientService var)
        {
            return ValidateInternal(var, out _);
        }

        /// <summary>
        /// Загальний метод для валідації з перевіркою ліміту категорій
        /// </summary>
        public OutValidateArgs ValidateWithCheckFinmon(IClientService clientService)
        {
            // Validate already checks category limits for ValidateAccount requests, which is the
            // type used online here. The check is therefore run here only when the offline path
            // produced a synthetic answer, that is, when validationParams is null.
            var res = ValidateInternal(clientService, out var validationParams);
            if (validationParams == null)
            {
                CheckCommonCategoryLimits(res, clientService);
            }

            return res;
        }

        /// <summary>
        /// After a positive online answer, this runs the full answer processing of
        /// PaymentReceiverValidationCompleted for this service, including the Success event, and
        /// that processing can still turn the result false. DoNotCloseValidationScreen is set
        /// first, so the raised status carries it.
        /// </summary>
        public OutValidateArgs ValidateAndSetOverrideParams(IClientService var)
        {
            OutValidateArgs outValidateArgs = ValidateInternal(var, out var validationParams);
            if (validationParams != null)
            {
                validationParams.DoNotCloseValidationScreen = true;
            }

            if (outValidateArgs != null && outValidateArgs.ValidateResult && validationParams != null)
            {
                ValidationEventArgs validationEvent = new ValidationEventArgs(outValidateArgs, validationParams);
                PaymentReceiverValidationCompleted(validationEvent, out bool validationResult, var);
                outValidateArgs.ValidateResult = validationResult;
            }
            return outValidateArgs;
        }

        /// <summary>
        /// Chooses between the single background run and the synchronous batch. The mode comes from
        /// a service's revalidate_all_services variable, where the first integer found wins,
        /// otherwise from the kiosk property. One service, or mode 1 when no service has a non-null
        /// orders_products, falls back to BeginValidate and returns true without waiting. Modes 1
        /// and 2 return the result of ValidateAll; any other mode does nothing and returns true.
        /// </summary>
        public bool ValidateServices(Action<IClientService, OutValidateArgs> validateAction = null, ValidationParam param = null)
        {
            var services = ClientServiceManager.ClientServices?.ToList();
            // With zero or one service the mode is fixed at 0 and no variables are read.
            int? revalidateAllServices = (services.Count > 1 ? (int?)null : 0);

            if (revalidateAllServices == null)
            {
                foreach (var service in services)
                {
                    if (service.TryGetVariable("revalidate_all_services", out Variable variable))
                    {
                        object value = variable.Value;

                        // A value is accepted as a boxed int or as text that parses as an int. For
                        // example, "2" gives 2, while "abc" is skipped and the next service is
                        // tried.
                        if (value is int)
                        {
                            revalidateAllServices = (int)value;
                            break;
                        }
                        else if (int.TryParse(variable.Value?.ToString(), out int intValue))
                        {
                            revalidateAllServices = intValue;
                            break;
                        }
                    }
                }

                if (revalidateAllServices == null)
                {
                    revalidateAllServices = RevalidateAllServices;
                }

                // Example: three services in mode 1, none holding orders_products, drop to mode 0
                // and a single background run. In mode 2 they are all validated, whatever their
                // variables.
                if ((revalidateAllServices > 0 && services.Count <= 1) || (revalidateAllServices == 1 && services.Count > 1 && !services.Any(x => x.HasNotNullVariable("orders_products"))))
                {
                    revalidateAllServices = 0;
                }
            }

            if (revalidateAllServices != null)
            {
                switch (revalidateAllServices)
                {
                    case 0:
                        BeginValidate(param);
                        break;
                    case 1:
                    case 2:
                        return ValidateAll(services, validateAction);
                }
            }
            return true;
        }

        /// <summary>
        /// Validates each service in order and stops at the first failure, returning false; an
        /// exception also gives false. Offline services only need a positive synthetic answer,
        /// while online ones go through PaymentReceiverValidationCompleted, whose result replaces
        /// ValidateResult. validateAction sees each raw answer before that processing.
        /// </summary>
        private bool ValidateAll(List<IClientService> services, Action<IClientService, OutValidateArgs> validateAction)
        {
            OutValidateArgs outValidateArgs = null;
            ValidationParam validationParams = null;
            IClientService updateService = null;
            Logger.Info("Валідуємо всі сервіси...");

            try
            {
                int i = 0;
                foreach (IClientService service in services)
                {
                    i++;
                    updateService = service;

                    outValidateArgs = ValidateInternal(service, out validationParams);
                    if (validationParams != null)
                    {
                        validationParams.DoNotCloseValidationScreen = true;
                    }

                    validateAction?.Invoke(service, outValidateArgs);

                    if (outValidateArgs != null && validationParams == null && outValidateArgs.ValidateResult)
                    {
                        continue;
                    }

                    if (outValidateArgs != null && validationParams != null)
                    {
                        ValidationEventArgs validationEvent = new ValidationEventArgs(outValidateArgs, validationParams);
                        // Only the last service gets invokeComplete set to true, so Success is
                        // raised at most once, and only if that last service was checked online.
                        PaymentReceiverValidationCompleted(validationEvent, out bool validationResult, updateService, i == services.Count);

                        outValidateArgs.ValidateResult = validationResult;

                        if (outValidateArgs.ValidateResult)
                        {
                            continue;
                        }
                    }

                    // Reached for a null answer or for any failed answer; later services are not
                    // validated.
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// Every status is recorded here, and here the end event that the finished callback waits
        /// on is set. Before the event is raised, DoNotCloseValidationScreen is set when phone
        /// confirmation is still pending and any service asks for push client identification.
        /// </summary>
        private void OnValidationChanged(ValidationStatus status, ValidationParam parameters, string message = null)
        {
            _validationStatus = status;

            if (ClientServiceManager.NeedPhoneConfirmation && !ClientServiceContext.IsClientConfirmed)
            {
                //Перевірка необхідності додаткового підтвердження вводу даних, для того щоб не закривати екран після валідації.
                bool needConfirmInputData = ClientServiceManager.ClientServices.Any(x => x.Variables.HasVariable("use_push_client_identification"));
                if (needConfirmInputData)
                {
                    parameters.DoNotCloseValidationScreen = true;
                }
            }

            // The event is raised before the end event is set. ValidationFinished therefore does
            // not start before a ValidationChanged handler returns, unless that handler takes more
            // than ten seconds.
            ValidationChanged?.Invoke(this, new RequisiteValidationArgs(status, parameters, message));
            _validationEndEvent.Set();
        }

        private void OnValidationFinished(ValidationStatus status, ValidationParam parameters, string message = null)
        {
            ValidationFinished?.Invoke(this, new RequisiteValidationArgs(status, parameters, message));
        }

        #region Event Invokers

        private void OnValidationStarted()
        {
            // Subscribers receive null event args, not EventArgs.Empty.
            ValidationStarted?.Invoke(this, null);
        }

        private void OnAdvertisementValidation(ValidationEventArgs args)
        {
            AdvertisementValidation?.Invoke(this, args);
        }

        private void OnValidationCompleted(ValidationEventArgs args)
        {
            // The answer is applied to the service before ValidationCompleted subscribers run, so
            // they see the updated variables and limits. This is also where a negative server
            // answer becomes a Failed status.
            PaymentReceiverValidationCompleted(args, out _);
            ValidationCompleted?.Invoke(this, args);
        }

        private void OnValidationFailed(ValidationEventArgs args)
        {
            // Reached only for failures posted with a null answer, by ValidationThreadProc and
            // BeginValidateCurrentItem.
            PaymentReceiverValidationFailed(args);
            ValidationFailed?.Invoke(this, args);
        }

        #endregion //Event Invokers

        #region Event Callbacks

        private void ValidationFailedCallback(object arg)
        {
            // The failed and completed callbacks run on the captured context and first return the
            // receiver from Collecting to Enabled, undoing the started callback.
            if (PaymentsReceiver.State == PrState.Collecting)
            {
                PaymentsReceiver.SetState(PrState.Enabled);
            }

            OnValidationFailed(arg as ValidationEventArgs);
        }

        private void ValidationStartedCallback(object arg)
        {
            // Collecting is set before subscribers are told that validation started.
            PaymentsReceiver.SetState(PrState.Collecting);
            OnValidationStarted();
        }

        private void ValidationCompletedCallback(object arg)
        {
            if (PaymentsReceiver.State == PrState.Collecting)
            {
                PaymentsReceiver.SetState(PrState.Enabled);
            }

            OnValidationCompleted(arg as ValidationEventArgs);
        }

        private void AdvertisementValidationCallback(object arg)
        {
            OnAdvertisementValidation(arg as ValidationEventArgs);
        }

        private void ValidationFinishedCallback(object arg)
        {
            // Waits on a background thread so the captured context is not blocked. After up to
            // 10000 ms it raises ValidationFinished with the recorded status, or with
            // FailedPending if no status was recorded by then.
            Run.OnBackgroundThread(() =>
            {
                _validationEndEvent.WaitOne(10000);
                OnValidationFinished(_validationStatus ?? ValidationStatus.FailedPending, arg as ValidationParam);
            });
        }

        #endregion //Event Callbacks

        public IDBRequestCacheManager CacheManager => _cacheManager ?? (_cacheManager = DependencyManager.Resolve<IDBRequestCacheManager>());

        /// <summary>
        /// The body of the online run, executed synchronously on the validation thread. It posts
        /// the started callback, runs Validate and waits through any validation ad. It then posts
        /// the completed callback and the advertisement callback for any answer, positive or not,
        /// and posts the failed callback only when Validate returned null. These posts are queued
        /// ahead of the finished callback posted by ValidationThreadProcess.
        /// </summary>
        private void ValidationThreadProc(ValidationParam data)
        {
            Logger.InfoFormat("Поток стартовал...  Обьем трафика до начала операции: {0}",
                ConnectionManager.CurrentInterfaceTrafficUsage);

            //Оповещаем подписчиков о начале процесса валидации
            _asyncOperation.Post(_validationStartedCallback, null);

            var validationParam = data;

            OutValidateArgs args = Validate(validationParam);

            //Ждем, если идет показ рекламного ролика
            ClientServiceManager.WaitValidationAd();

            //Оповещаем подписчиков о валидации удачной или неудачной
            if (args != null)
            {
                _asyncOperation.Post(_validationCompletedCallback, new ValidationEventArgs(args, validationParam));
                _asyncOperation.Post(_advertisementValidationCallback, new ValidationEventArgs(args, validationParam));
            }
            else
            {
                _asyncOperation.Post(_validationFailedCallback, new ValidationEventArgs(null, validationParam));
            }

            Logger.InfoFormat("Поток завершил работу. Обьем трафика после завершения операции: {0}",
                ConnectionManager.CurrentInterfaceTrafficUsage);
        }
    
        /// <summary>
        /// Builds and sends one request for a service, through the cache. Undelivered payments are
        /// sent first, NFC state is checked, stale variables are removed, and only then is
        /// InValidateArgs built from the cleaned service. After the answer, payment-method
        /// tracking, hidden details, category limits and CNS buttons are updated. Any exception is
        /// logged and gives null, which callers treat as a failed request.
        /// </summary>
        public OutValidateArgs Validate(ValidationParam validationParam, IClientService service = null)
        {
            IDBRequestCacheManager requestManager = CacheManager;

            try
            {
                //Отправляем неотправленные платежи, если это нужно
                SendUndeliveredPayments();

                IClientService clientService = service ?? ClientServiceManager.CurrentItem;

                // IsNfcUsed is reset after the NFC read is logged with the lock id, so each read
                // is logged once. The nfc_used variable is handled separately by
                // CheckingNfcCardNumber.
                if (clientService.IsNfcUsed)
                {
                    clientService.IsNfcUsed = false;
                    _eventManager.AddToEventLog(EventSource.NfcCardReader, EventCode.NfcCardRead, clientService.KioskLockId.ToString());
                }

                CheckingNfcCardNumber(clientService);

                //Remove restricted variables
                clientService.Variables.RemoveWhere(x => FieldsToClearBeforeValidation.Contains(x.Name));

                // The language defaults to "uk-UA". The timeout is the service's
                // ValidationTimeout, from which ValidateInternal also derives its retry deadline.
                var inArgs = new InValidateArgs(
                    clientService.KioskLockId,
                    clientService.ServiceId,
                    clientService.Properties,
                    validationParam.RequestType,
                    validationParam.CurrentLanguage ?? "uk-UA",
                    clientService.PaymentMethod,
                    parentPayId: GetParantPayId(),
                    timeout: clientService?.Service?.Service?.ValidationTimeout);

                SetDepositedAmount(inArgs);

                Logger.DebugFormat("Проверка запроса в кеше...");
                // A cached answer is used as is, with no server call and no retries.
                OutValidateArgs outValidateArgs = requestManager.GetCachedRequest(inArgs);
                if (outValidateArgs == null)
                {
                    Logger.DebugFormat("Запроса в кеше нет, валидация на сервере...");
                    outValidateArgs = ValidateInternal(inArgs);
                    Logger.DebugFormat("Валидация на сервере завершена");

                    if (outValidateArgs != null && outValidateArgs.ValidateResult && outValidateArgs.СacheExpirationDate != null)
                    {
                        Logger.InfoFormat("С сервера получен ответ который необходимо закешировать. (ServiceID = {0}, RequestType = {1}, CurrentLanguage = {2}, СacheExpirationDate = {3}, СacheKeyVars = {4})", inArgs.ServiceID, inArgs.RequestType, inArgs.CurrentLanguage, outValidateArgs.СacheExpirationDate.Value.ToString("dd.MM.yyyy HH:mm:ss"), String.IsNullOrEmpty(outValidateArgs.СacheKeyVars) ? "Любое значение" : outValidateArgs.СacheKeyVars);

                        // Only successful answers with an expiration date are stored. Storing
                        // finishes before the answer is checked and changed below. A cached
                        // answer returned later skips the server, the retries and their
                        // statistics.
                        requestManager.SaveCachedRequest(inArgs, outValidateArgs);
                    }
                }
                else
                {
                    Logger.Info("Отсылаемый запрос найден в закешированных. Отправка запроса на сервер не требуется.");
                }

                // IsInitialValidation is true when the last validated method still equals the id
                // of a newly constructed PaymentMethod. The current method is then recorded for
                // the next comparison.
                clientService.IsInitialValidation = clientService.LastValidatedPaymentMethod == new PaymentMethod().GetId();
                clientService.LastValidatedPaymentMethod = clientService.PaymentMethod;

                if (outValidateArgs?.HiddenDetails?.Any() == true)
                {
                    // Hidden details accumulate: new entries are added to the existing list, and
                    // Union drops duplicates.
                    clientService.HiddenDetails = clientService.HiddenDetails.Union(outValidateArgs.HiddenDetails).ToList();
                }

                if (validationParam.RequestType == "ValidateAccount")
                {
                    // Limit checks can turn a positive answer negative and write the limit message
                    // into it before it is returned, and this applies to cached answers too.
                    CheckCommonCategoryLimits(outValidateArgs, clientService);
                }

                SetCnsButtons(outValidateArgs);

                return outValidateArgs;
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Reads three CNS control variables from the answer. The clear flag is tested before the
        /// button list, so an answer with both replaces the old buttons with the new ones. Errors,
        /// including a null answer, are logged and stop processing at the point where they occur.
        /// </summary>
        private void SetCnsButtons(OutValidateArgs outValidateArgs)
        {
            try
            {
                // The hide flag is copied to the global variables with whatever value it has.
                if (outValidateArgs.Vars.TryGetVariable("hide_used_cns_method_buttons", out string hideUsedButtons))
                {
                    ClientServiceManager.GlobalVariables.SetValue("hide_used_cns_method_buttons", hideUsedButtons);
                }

                // Only the variable's presence matters; its value is discarded.
                if (outValidateArgs.Vars.TryGetVariable("clear_choose_cns_method_buttons", out string _))
                {
                    Logger.Info("Очищаємо кнопки CNS.");
                    ClientServiceContext.ClientCnsButtons = null;
                }

                if (outValidateArgs.Vars.TryGetVariable("choose_cns_method_buttons", out string buttonsJson) && !string.IsNullOrEmpty(buttonsJson))
                {
                    var buttons = Newtonsoft.Json.JsonConvert.DeserializeObject<List<CnsButton>>(buttonsJson);
                    // An empty list leaves the current buttons in place.
                    if (buttons != null && buttons.Any())
                    {
                        ClientServiceContext.ClientCnsButtons = new ClientCnsButtons()
                        {
                            Buttons = buttons
                        };

                        Logger.Info($"Встановлено {buttons.Count} кнопок CNS ({string.Join(", ", buttons.Select(x => x.IconType.ToString()).ToArray())}).");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Помилка при встановленні кнопок CNS.", ex);
            }
        }

        /// <summary>
        /// Applies FinMon category limits to an answer. The count limit is checked only for
        /// positive answers; on failure, the message goes into both ValidateMessage and
        /// message_box_error_validation_message, and the answer becomes negative. Otherwise any
        /// limit in the answer is stored with UpsertCategoryLimit, also for answers that were
        /// already negative. The amount limit is checked last, and only while the answer is still
        /// positive.
        /// </summary>
        private void CheckCommonCategoryLimits(OutValidateArgs outValidateArgs, IClientService service = null)
        {
            if (outValidateArgs == null)
            {
                return;
            }

            service = service ?? ClientServiceManager.CurrentItem;

            CommonCategoryLimit serviceLimit = outValidateArgs.FinMonValidateArgs != null ? new CommonCategoryLimit(outValidateArgs.FinMonValidateArgs.CommonCategoryId, outValidateArgs.FinMonValidateArgs.PayMaxForCommonCatrgory, outValidateArgs.FinMonValidateArgs.FMPaymentsCount) : null;

            if (outValidateArgs.ValidateResult && !ClientServiceManager.CheckCountCommonCategoryLimit(out string errorMessage, serviceLimit, service))
            {
                outValidateArgs["message_box_error_validation_message"] = outValidateArgs.ValidateMessage = errorMessage;
                outValidateArgs.ValidateResult = false;
            }
            else if (serviceLimit != null)
            {
                ClientServiceManager.UpsertCategoryLimit(serviceLimit, service);
            }
            if (outValidateArgs.ValidateResult && !ClientServiceManager.CheckAmountCommonCategoryLimit(out errorMessage, service))
            {
                outValidateArgs["message_box_error_validation_message"] = outValidateArgs.ValidateMessage = errorMessage;
                outValidateArgs.ValidateResult = false;
            }
        }

        /// <summary>
        /// Runs the same checks for an event's answer, but ValidateResult is neither read nor
        /// changed. The message is written to the service's variables, and the method returns true
        /// only when both limits pass.
        /// </summary>
        private bool CheckCommonCategoryLimits(ValidationEventArgs e, IClientService service = null)
        {
            service = service ?? ClientServiceManager.CurrentItem;

            CommonCategoryLimit serviceLimit = e.FinMonValidateArgs != null ? new CommonCategoryLimit(e.FinMonValidateArgs.CommonCategoryId, e.FinMonValidateArgs.PayMaxForCommonCatrgory, e.FinMonValidateArgs.FMPaymentsCount) : null;

            if (!ClientServiceManager.CheckCountCommonCategoryLimit(out string errorMessage, serviceLimit, service))
            {
                service.Variables.SetValue("message_box_error_validation_message", errorMessage);
                return false;
            }
            else if (serviceLimit != null)
            {
                ClientServiceManager.UpsertCategoryLimit(serviceLimit, service);
            }
            if (!ClientServiceManager.CheckAmountCommonCategoryLimit(out errorMessage, service))
            {
                service.Variables.SetValue("message_box_error_validation_message", errorMessage);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Keeps the nfc_used marker only while the entered number still matches the card. Example:
        /// with card_reader_value "A" and token "B", an acc_number of "A" or "B" keeps the marker
        /// and "C" removes it. acc_number takes precedence over card_number, and with no card value
        /// nothing is checked.
        /// </summary>
        public void CheckingNfcCardNumber(IClientService clientService = null)
        {
            clientService = clientService ?? ClientServiceManager.CurrentItem;

            if (clientService.IsNfcUsed || clientService.HasVariable("nfc_used","1"))
            {
                // Перечитываем номер карты
                var cardId = clientService.Variables.FirstOrDefault(x => x.Name == "card_reader_value")?.Value?.ToString();
                if (!string.IsNullOrEmpty(cardId))
                {
                    var tokenNumber = clientService.Variables.FirstOrDefault(x => x.Name == "card_reader_token_value")?.Value?.ToString();

                    var accountNumber = clientService.Variables.FirstOrDefault(x => x.Name == "acc_number")?.Value?.ToString()
                                        ?? clientService.Variables.FirstOrDefault(x => x.Name == "card_number")?.Value?.ToString();

                    // Если введённый номер не совпадает ни с токеном, ни с номером карты, снимаем признак NFC
                    if (accountNumber != tokenNumber && accountNumber != cardId)
                    {
                        clientService.Variables.RemoveWhere(x => x.Name == "nfc_used");
                    }
                }
            }
        }

        /// <summary>
        /// Отправка недоставленных платежей
        /// </summary>
        private void SendUndeliveredPayments()
        {
            // Runs only when the setting is on, and the validation waits until
            // DeliverUndeliveredPayments returns. The returned count is logged as payments not
            // sent.
            if (_settings.PaymentsSettings.NeedToSendUndeliveredPaymentsBeforeValidation)
            {
                Logger.Info("Відправляємо невідправлені платежі на сервер.");
                int cnt = PaymentsSender.DeliverUndeliveredPayments();
                if (cnt > 0)
                {
                    Logger.Info($"Не вдалося відправити {cnt} платежів на сервер.");
                }
            }
        }

        /// <summary>
        /// Sends one request and retries on failure. A failed first call is always retried once,
        /// because tryAgain starts true. Later calls retry only while URL enumeration is on, the
        /// deadline of now plus the service timeout (or 45000 ms) has not passed, and retryCount is
        /// above zero. Example with enumeration on and 3 addresses: attempts run with counts 3, 2,
        /// 1 and 0, four in all, then null is returned. With enumeration off, timeout and
        /// retryCount stay null, the lifted comparisons are false, and two attempts are made.
        /// </summary>
        private OutValidateArgs ValidateInternal(InValidateArgs inArgs, bool tryAgain = true, DateTime? timeout = null, int? retryCount = null)
        {
            ServiceStatisticType? serviceStatisticType = null;

            try
            {
                //Если включен перебор ссылок. То при ошибке протокола, ошибки связи и пр. повторяем Validate ещё раз.
                if (EnableUrlEnumerationOnValidation)
                {
                    timeout = timeout ?? DateTime.Now.AddMilliseconds(inArgs.Timeout ?? 45000);
                    retryCount = retryCount ?? ConnectionManager?.AddressCount ?? 10;
                }

                // The request type picks the endpoint: confirmation types go to phone
                // verification, full-name types to the client name service, and all others to
                // ValidateExZip, each sending the args archived by ArchiverSerializer. Any
                // returned result, even null, ends the call without a retry, and using disposes
                // each client.
                if (ValidationDataKey.ConfirmationRequestTypes.Contains(inArgs.RequestType))
                {
                    using (IPhoneNumberVerificationService phoneNumberService = ConnectionManager.PhoneNumberVerificationService)
                    {
                        var result = phoneNumberService.PhoneNumberVerificationRequestZip(Garvifen.BusinessObjects.Archiver.ArchiverSerializer.ArchiveObject<InValidateArgs>(inArgs));
                        return result;
                    }
                }
                else if (ValidationDataKey.ClientFullNameRequestTypes.Contains(inArgs.RequestType))
                {
                    using (IClientFullNameService clientFullNameService = ConnectionManager.ClientFullNameService)
                    {
                        var result = clientFullNameService.ConfirmClientFullNameRequestZip(Garvifen.BusinessObjects.Archiver.ArchiverSerializer.ArchiveObject<InValidateArgs>(inArgs));
                        return result;
                    }
                }
                else
                {
                    using (IPaymentsService paymentService = ConnectionManager.PaymentsService)
                    {
                        var result = paymentService.ValidateExZip(Garvifen.BusinessObjects.Archiver.ArchiverSerializer.ArchiveObject<InValidateArgs>(inArgs), inArgs.Timeout ?? 0);
                        return result;
                    }
                }
            }
            catch (StatusCodeException ex)
            {
                Logger.Error(ex.Message);
                serviceStatisticType = ServiceStatisticType.ConnectionProtocolError;
            }
            catch (CommunicationException)
            {
                Logger.Info("Ошибка связи");
                serviceStatisticType = ServiceStatisticType.ConnectionError;
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
                serviceStatisticType = ServiceStatisticType.UnknownError;
            }
            finally
            {
                // Failures are counted in service statistics only for ValidateAccount requests,
                // one entry per failed attempt, so each retry adds its own entry.
                if (serviceStatisticType != null && inArgs.RequestType == "ValidateAccount")
                {
                    StatisticAccounter.AddServiceStatistic(serviceStatisticType.Value, inArgs.ServiceID, null, null, false, null);
                }
            }

            if (tryAgain || (EnableUrlEnumerationOnValidation && timeout >= DateTime.Now && retryCount > 0))
            {
                Logger.Info("Повторная валидация...");
                return ValidateInternal(inArgs, false, timeout, retryCount - 1);
            }

            return null;
        }

        /// <summary>
        /// Runs on the validation thread. A service id of 0 or less throws, and
        /// ValidationThreadProcess turns that into FailedPending; an active service continues
        /// synchronously into ValidationThreadProc.
        /// </summary>
        private void BeginValidateCurrentItem(ValidationParam validationParam)
        {
            IClientService clientService = ClientServiceManager.CurrentItem;
            if (clientService.ServiceId <= 0)
            {
                throw new Exception("Реквизиты не указаны");
            }

            Logger.InfoFormat("Сервис: {0}. Платеж #{1}. Тип запроса: {2}. Реквизиты: {3}", clientService.ServiceId, clientService.KioskLockId, validationParam.RequestType, clientService.PropsStrHidden);

            // An inactive service gets no server request; the failure is posted with no answer.
            if (!clientService.Service.Service.Activated)
            {
                PaymentsReceiver.SetState(PrState.Enabled);
                _asyncOperation.Post(_validationFailedCallback, new ValidationEventArgs(null, validationParam));
                Logger.WarnFormat("Сервис #{0} неактивен. Проверка реквизитов невозможна", clientService.ServiceId);
                return;
            }

            Logger.Info("Запуск валидации на сервере");
            ValidationThreadProc(validationParam);
        }

        /// <summary>
        /// A parent pay id is sent only for multi-service or change-service validation. It is the
        /// first client service's PayId, or its KioskLockId when PayId is null or 0, or null when
        /// both are. Example: PayId 0 with lock 77 gives 77, and PayId 15 gives 15.
        /// </summary>
        private long? GetParantPayId()
        {
            long? parentPayId = ClientServiceManager.ClientServices?.FirstOrDefault()?.PayId;
            long? keyLockId = ClientServiceManager.ClientServices?.FirstOrDefault()?.KioskLockId;

            return !ClientServiceContext.IsMultiService && !ClientServiceContext.IsValidationForChangeService
                ? (long?)null
                : parentPayId == null || parentPayId == 0
                    ? (keyLockId == null || keyLockId == 0
                        ? (long?)null
                        : keyLockId)
                    : parentPayId;
        }

        /// <summary>
        /// Устанавливает переменные пришедшие с мультипродуктом (либо со сдачей)
        /// </summary>
        /// <param name="inValidateArgs"></param>
        private void SetDepositedAmount(InValidateArgs inValidateArgs)
        {
            // Cash details are attached when validating for a change service or once cash has been
            // paid, so the request carries the deposited amount, the current banknote and every
            // paid service.
            if (ClientServiceContext.IsValidationForChangeService || ClientServiceManager.PaidCash > 0)
            {
                inValidateArgs.MaxPossibleCash = ClientServiceManager.MaxPossibleCash;
                inValidateArgs.DepositedAmount = ClientServiceManager.PaidCash;
                inValidateArgs.ChangeBanknote = PaymentsReceiver.CurrentDenomination;
                inValidateArgs.PaidServices = GetPaidServices();
            }
        }

        private List<PaidService> GetPaidServices()
        {
            // Produces one entry per client service, in list order.
            return ClientServiceManager.ClientServices.Select(x => new PaidService
            {
                PayId = x.GetPayId(),
                ServiceId = x.ServiceId,
                PayAmount = x.TotalCashSum,
                ClientCommAmount = x.TotalCommSum,
                Props = x.Properties
            }).ToList();
        }

        /// <summary>
        /// Shows the window on the caller's thread and does the rest on a background thread.
        /// success and failed are invoked on that thread, not through the captured context, and
        /// failed receives null when Validate failed. The answer's variables are copied to the
        /// service, but the overrides applied by PaymentReceiverValidationCompleted are not. The
        /// in-progress flag is not used, so this can run alongside BeginValidate.
        /// </summary>
        public void PhoneNumberVerificationRequest(Action<OutValidateArgs> success, Action<OutValidateArgs> failed, ValidationParam validationParam, IClientService service = null)
        {
            if (validationParam?.ShowValidationScreen ?? false)
            {
                UIManager.ShowValidationWindow();
            }

            Run.OnBackgroundThread(() =>
            {
                service = service ?? ClientServiceManager.CurrentItem;
                if (service.KioskLockId == 0)
                {
                    SetNewKioskLock(service);
                }

                OutValidateArgs args = Validate(validationParam, service);

                if (args != null)
                {
                    SetVarsFromValidation(args.Vars, service);
                }

                if (args?.ValidateResult == true)
                {
                    success(args);
                }
                else
                {
                    failed(args);
                }
            });
        }
    }
}
