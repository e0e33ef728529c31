/*
 * Brings up the payments receiver's devices and event wiring. Initialize hooks the payment
 * enable/disable sources and settings changes, then checks the database and terminal certificate
 * and closes payments and payouts left open. After that it starts the bill validator and a
 * background printer search, and, when configured, the dispenser and card reader. The validator
 * and the printer search each get one delayed retry through a one-shot Timer if the first attempt
 * fails. Shared state such as Validator, Printers, CanSearchPrinter and the error type set through
 * SetErrorType ties the start-up steps to the device event handlers.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Timers;
using Interfaces;
using Interfaces.ClientService;
using Interfaces.Device;
using Interfaces.Device.Dispenser;
using Interfaces.Device.Readers;
using Interfaces.Device.Readers.ETicket;
using Interfaces.DB;
using Interfaces.DB.Enums;
using Interfaces.Event;
using Interfaces.Exceptions;
using Interfaces.Modules;
using Interfaces.PaymentReceiver;
using Interfaces.PaymentReceiver.Event;
using Interfaces.Printers;
using Interfaces.Printers.Enum;
using Interfaces.RequisitesValidation;
using Interfaces.Statistic;
using log4net;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Enums;
using Garvifen.BusinessObjects.Payments;
using Garvifen.BusinessObjects.PR;
using Garvifen.BusinessObjects.Statistic;
using Garvifen.Terminal.Devices.Validators.CashValidator;
using SettingsConfig;
using Utilities;
using Polly;
using Interfaces.CashValidator.Enums;
using Interfaces.CashValidator;
using Interfaces.CashValidator.Events;
using Timer = System.Timers.Timer;


namespace Garvifen.Terminal.Modules
{
    internal partial class PaymentsReceiver : IPaymentsReceiver, INotifyPropertyChanged, IInitializable
    {
        #region Event

        //событие - когда состояние PinPad изменилось на Error.
        public event EventHandler StateError;

        //событие - когда состояние PinPad изменилось на Idle.
        public event EventHandler StateIdle;

        //событие - когда сервис недоступен. 
        public event EventHandler ServiceUnavailable;

        //событие - когда стартовала оплата. 
        public event EventHandler<PaymentEventArgs> PaymentStarted;

        //событие - разрешен прием купюр. 
        public event EventHandler PaymentAllowed;

        //событие - запрещен прием купюр. 
        public event EventHandler PaymentProhibited;

        //событие - банкнота принята. 
        public event EventHandler<PaymentEventArgs> BillAccepted;

        //событие - Успешное закрытие платежа.
        public event EventHandler PaymentOkClosed;

        //событие - Закрытие платежа отменой.
        public event EventHandler PaymentCancelClosed;

        //событие - устройство свободно.
        public event EventHandler ValidatorIdle;

        //событие - устройство занято.
        public event EventHandler ValidatorBusy;

        //событие - первый купюроприемник выдал не ту купюру
        public event EventHandler<NominalEventArgs> FirstBillIncorrect;

        //купюроприемник выдал не ту купюру
        public event EventHandler<NominalEventArgs> BillIncorrect;

        //событие - вывод сообщения.
        public event EventHandler<MessageEventArgs> MessageShow;

        //событие - превышена допустимая сумма оплаты
        public event EventHandler<AmountEventArgs> PaymentAmountExceeded;

        //событие -сумма во время оплаты не введена
        public event EventHandler<AmountEventArgs> PaymentAmountLess;

        //событие - сумма всех пополнений больше, чем CashOverTrashholdAmount
        public event EventHandler<AmountEventArgs> AllPaymentAmountMoreAllMaxPay;

        //событие состояния модуля
        private event EventHandler StateChanged;

        /// <summary>
        /// Raised through OnInitialized only after IsInitialized has been set; by then the printer
        /// search may still be running on a worker thread.
        /// </summary>
        public event EventHandler Initialized;

        public event EventHandler NeedAdditionalService;

        public event EventHandler<CommandResult<CardData>> CardInserted;
        public event EventHandler CardRemoved;

        // Validator

        public event EventHandler<NominalEventArgs> NoteHeldInBezel;
        public event EventHandler<PayoutAmountEventArgs> BillDispensed;
        public event EventHandler<PayoutAmountEventArgs> BillDispensing;
        public event EventHandler NoteStored;
        public event EventHandler<ErrorPayoutEventArgs> ErrorDuringPayout;
        #endregion

        #region Property
        /// <summary>
        /// Сервис учета статистики
        /// </summary>
        public IStatisticAccounter StatisticAccounter => _statisticAccounter ?? (_statisticAccounter = DependencyManager.Resolve<IStatisticAccounter>());

        /// <summary>
        /// Модуль проверки реквизитов
        /// </summary>
        private IRequisitesValidator RequisitesValidator => _requisitesValidator ?? (_requisitesValidator = DependencyManager.Resolve<IRequisitesValidator>());

        /// <summary>
        /// Casts DefaultPrinter to IPrinterState, so a null DefaultPrinter yields UNKNOWN; a
        /// non-null printer that does not implement IPrinterState makes the cast throw
        /// InvalidCastException.
        /// </summary>
        public PrinterState PrinterState
        {
            get
            {
                return ((IPrinterState)DefaultPrinter)?.PrinterState ?? PrinterState.UNKNOWN;
            }
        }

        public bool ServiceMenuActive
        {
            get
            {
                return _serviceMenuActive;
            }
            set
            {
                _serviceMenuActive = value;
                OnPropertyChanged("ServiceMenuActive");

                //trigger event
                if (!value)
                {
                    // Closing the service menu passes the stored _errorType back to SetErrorType,
                    // so the current error is applied again instead of staying set only in the
                    // field.
                    SetErrorType(_errorType, true, true);
                }
            }
        }

        public string DigitalSignature { get; set; }

        public bool InWaitClosePayments { get; set; }
        #endregion Property

        #region Method

        public bool Initialize()
        {
            Logger.Info("Инициализация модуля...");

            //Если устройство инициализировано, выполняем деинициализацию перед новой инициализацией, чтобы
            //отменить подписку на события
            if (IsInitialized)
            {
                Logger.Info("Модуль уже был проинициализирован");
                Uninitialize();
            }

            // The same pair of handlers is attached to three sources, so the connection manager,
            // the remote controller or the payments sender can each switch payment acceptance on
            // or off.
            ConnectionManager.EnableReceivePayments += OnEnableReceivePayments;
            ConnectionManager.DisableReceivePayments += OnDisableReceivePayments;

            RemoteController.EnableReceivePayments += OnEnableReceivePayments;
            RemoteController.DisableReceivePayments += OnDisableReceivePayments;

            // The sender is resolved again on every Initialize, and its handlers are attached to
            // that fresh instance.
            _paymentsSender = DependencyManager.Resolve<IPaymentsSender>();
            _paymentsSender.EnableReceivePayments += OnEnableReceivePayments;
            _paymentsSender.DisableReceivePayments += OnDisableReceivePayments;

            //подписка на события изменения настроек
            DependencyManager.Resolve<SettingsManager>().PropertyChanged += Settings_PropertyChanged;
            // Both the global settings manager and the validator settings feed the same handler.
            Settings.ValidatorSettings.PropertyChanged += Settings_PropertyChanged;

            BillsManager.BillAcceptInfosUtpdated += BillAcceptInfosUtpdated;

            var dbManager = DependencyManager.Resolve<IDBManager>();

            UpdatePaymentNotifierData();

            try
            {
                // Error state is raised before the checks below, and each failed check then adds
                // its own error type.
                OnStateError();

                if (dbManager.HasError)
                {
                    // A database error is flagged but does not stop initialization.
                    SetErrorType(PR_ERROR_TYPE.DATABASE_ERROR, true, true);
                }

                var cert = Certificates.GetTerminalCertificate();

                // A missing certificate is flagged but is not fatal, and TerminalId keeps its
                // previous value in that case.
                if (cert == null)
                {
                    Logger.Error("Сертификат терминала не загружен!");
                    SetErrorType(PR_ERROR_TYPE.CERTIFICATE_ERROR, true, true);
                }
                else
                {
                    TerminalId = Certificates.TerminalID;
                }

                //Закрываем открытые до этого платежи
                var closedOldPayments = PaymentContextManager.CloseAllPayments();

                // Payments are closed before payouts, and each count is logged only when it is
                // above zero.
                if (closedOldPayments > 0)
                {
                    Logger.InfoFormat("Закрыто {0} ранее открытых платежей", closedOldPayments);
                }

                var closedOldPayout = PayoutContextManager.CloseAllPayouts();

                if (closedOldPayout > 0)
                {
                    Logger.InfoFormat("Закрито {0} раніше відкритих видач.", closedOldPayout);
                }
            }
            catch (Exception ex)
            {
                // Any exception in the block, including one from closing payments or payouts, is
                // reported as CERTIFICATE_ERROR. Initialize then returns false without setting
                // IsInitialized, and the subscriptions made above stay attached.
                Logger.Error(ex.Message);
                SetErrorType(PR_ERROR_TYPE.CERTIFICATE_ERROR, true, true);
                return false;
            }

            // The state handler is attached only after the database, certificate and cleanup block
            // has passed.
            StateChanged += PaymentsReceiverStateChanged;

            var selectedValidatorType = DbSettingsConfig.GetConfigValue(KioskConfigParameters.SelectedBillAcceptor);
            var selectedValidatorComPort = DbSettingsConfig.GetConfigValue(DeviceType.BILL_ACCEPTOR + "ComPort");

            if (string.IsNullOrEmpty(selectedValidatorType))
            {
                // An empty type falls back to Validators.All, which lets CashValidator.Create try
                // every type; the detected type is then stored by InitializeValidator.
                selectedValidatorType = Validators.All.ToString();
            }

            if (string.IsNullOrEmpty(selectedValidatorComPort))
            {
                // A missing port is passed on as "-1".
                selectedValidatorComPort = "-1";
            }

			// Enum.Parse throws ArgumentException for a stored name that is not a Validators
			// member, and nothing here catches it.
			Validators device = (Validators)Enum.Parse(typeof(Validators), selectedValidatorType);
            // The 600 is a retry delay in seconds: on a ValidatorException the retry timer fires
            // after 600 * 1000 = 600000 ms.
            InitializeValidator(device, selectedValidatorComPort, 600);

            var printerFactory = DependencyManager.Resolve<IPrinterFactory>();
            // The handler detaches itself when it first fires, so it reacts to one search end per
            // subscription.
            if (printerFactory != null)
                printerFactory.SearchEnded += OnPrinterSearchEnded;
            
            // Returns at once because the search runs on the thread pool, so the steps below do
            // not wait for printers.
            SearchPrinters(600);
          

            IsInitialized = true;

            OnInitialized();

            // The dispenser is resolved only when a dispenser port is configured; a resolution
            // failure is logged and leaves Dispenser null.
            if (!string.IsNullOrEmpty(Settings.DeviceSettings.DispenserPort))
            {
                try
                {
                    var dispenser = DependencyManager.Resolve<IDispenserManager>();

                    Dispenser = dispenser;
                }
                catch (Exception e)
                {
                    Logger.Error(e.Message, e);
                    Dispenser = null;
                }
            }

            if (!string.IsNullOrEmpty(Settings.DeviceSettings.CardReaderUrl))
            {
                // The card reader is started only when a reader URL is configured.
                InitializeCardReader();
            }

            Logger.Info("Инициализация модуля выполнена");

            return true;
        }

        /// <summary>
        /// Resolves the card reader search manager and opens it. Only when Open(false) succeeds are
        /// the insert and remove handlers attached; a failed open or any exception leaves
        /// CardReader null, and a null resolution returns without changing CardReader.
        /// </summary>
        public void InitializeCardReader()
        {
            try
            {
                var cardReader = DependencyManager.Resolve<IDeviceSearchManager<IETicketCardReader>>();

                if (cardReader == null)
                {
                    return;
                }

                CardReader = cardReader;

                if (CardReader.Open(false))
                {
                    CardReader.Device.CardInserted += OnCardInserted;
                    CardReader.Device.CardRemoved += OnCardRemoved;
                }
                else
                {
                    CardReader = null;
                }
            }
            catch (Exception e)
            {
                Logger.Error(e.Message, e);
                CardReader = null;
            }
        }
        /// <summary>
        /// Refreshes the stored list of physical ports, then creates and opens the validator. It
        /// checks the port against configuration, registers the device and its serial number, and
        /// syncs the selected type into settings. Finally it applies bill routing and payout bills
        /// and sends a cash snapshot. Only a ValidatorException is caught; it flags VALIDATOR_ERROR
        /// and, if nextAttemptToFindValidator is given, schedules one retry.
        /// </summary>
        public void InitializeValidator(Validators device, string port, int? nextAttemptToFindValidator = null)
        {
            UpdateComPorts();
            var comPortConfigParam = DeviceType.BILL_ACCEPTOR + "ComPort";
            // Raised before any device work; the reset handler below skips routing updates while
            // this flag is true.
            ValidatorNotInitialized = true;
            try
            {
                InsertSecureModeEvent();

                // Validator is set both from Create's return value and inside the first callback,
                // which also subscribes the handlers; the second callback unsubscribes them and
                // sets Validator to null.
                Validator = CashValidator.Create(device, port,
                    (validator) =>
                    {
                        Validator = validator;
                        SubscribeToValidatorEvents(Validator);
                    },
                    (validator) =>
                    {
                        UnsubscribeFromValidatorEvents(Validator);
                        Validator = null;
                    });
            
                Validator.Open();
            
                var confComPort = DbSettingsConfig.GetConfigValue(comPortConfigParam);
                // Compares the port the validator actually opened on with the stored one. For
                // example, stored COM3 and found on COM5 logs an ACCEPTOR_COM_PORT_CHANGED event
                // with COM5 and sets DB_ERROR; an empty stored port skips the check.
                if (!string.IsNullOrEmpty(confComPort) && !Validator.PortName.Equals(confComPort))
                {
                    PaymentReceiverError = "Відбулася зміна COM порту купюроприймача ";
                    EventManager.AddToEventLog(EventSource.MAIN_COMPONENT, EventCode.ACCEPTOR_COM_PORT_CHANGED, Validator.PortName);
                    Logger.Info(PaymentReceiverError);
                    SetErrorType(PR_ERROR_TYPE.DB_ERROR, true, true);
                }
                if (device == Validators.All)
                {
                    // Only a search across all types stores what was found, so the next start
                    // reads a concrete type and port from config.
                    DbSettingsConfig.AddToKioskConfigSettings(KioskConfigParameters.SelectedBillAcceptor, Validator.ValidatorType.ToString());
                    DbSettingsConfig.AddToKioskConfigSettings(comPortConfigParam, Validator.PortName);
                }

                Logger.InfoFormat("Валидатор. Код изделия: {0}. Серийный номер: {1}. Подключен на {2}",
                                  Validator.PartNumber, Validator.SerialNumber, Validator.PortName);

                var replaceDevice = _dbKioskData.GetKioskProperty(KioskPropertyKeys.GetValidatorVersionV2);
                var notBoxVersion = _dbKioskData.GetKioskProperty(KioskPropertyKeys.NotBoxVersion);

                // Serial tracking is on when the property is "1" or missing; the not-box mode
                // skips reading the last stored serial and leaves it empty.
                bool serialNumberUse = replaceDevice == "1" || string.IsNullOrEmpty(replaceDevice);
                bool nbVersion = notBoxVersion == "1";

                var dbManager = DependencyManager.Resolve<IDBKioskDeviceManager>();
                string lastSerial = !nbVersion
                            ? dbManager.GetLastSerial(DeviceType.BILL_ACCEPTOR, true)
                            : string.Empty;


                if (dbManager.AddToKioskDevices(DeviceType.BILL_ACCEPTOR, Validator.PartNumber, Validator.SerialNumber, string.Empty, extraParams: Validator.ExtraParams))
                {
                    // Since && binds tighter than ||, this reads (tracking on, serial present and
                    // differing from the last one) or (not-box mode with an empty serial). For
                    // example, last serial A1 and new serial B2 with tracking on logs
                    // ACCEPTOR_SERIAL_CHANGED and forces the event upload. This runs only when
                    // AddToKioskDevices returns true.
                    if (serialNumberUse && !string.IsNullOrEmpty(Validator.SerialNumber)
                        && lastSerial != Validator.SerialNumber
                        || (nbVersion && string.IsNullOrEmpty(Validator.SerialNumber)))
                    {
                        EventManager.AddToEventLog(EventSource.MAIN_COMPONENT,
                            EventCode.ACCEPTOR_SERIAL_CHANGED, Validator.SerialNumber);
                        DependencyManager.Resolve<IEventsSender>().ForceSendEventsToServer();
                    }
                }

                var currentValidatorType = Validator.ValidatorType.ToString();

                // Settings are saved only when the detected type differs from the stored
                // selection.
                if (Settings.ValidatorSettings.SelectedValidator != currentValidatorType)
                {
                    Settings.ValidatorSettings.SelectedValidator = currentValidatorType;
                    DependencyManager.Resolve<SettingsManager>().Save();
                }

                // Routing comes first, then the payout bill list, then the cash balance snapshot.
                SetBillsRouting();

                UpdatePayoutAvailableBills();

                CashSnapshotManager.SendCashBalanceSnapshot(false);
            }
            catch (ValidatorException e)
            {
                Logger.ErrorFormat("{0}. Статус: {1}", e.Message, e.ValidatorStatusCode);
                SetErrorType(PR_DEVICE_ERROR_TYPE.VALIDATOR_ERROR, true);
                EventManager.AddToEventLog(EventSource.MAIN_COMPONENT, EventCode.ATTENTION_JUST_RESTARTED, null);

                // The retry passes null as its own delay, so at most one retry follows; the
                // timer's Elapsed handler runs on a thread-pool thread.
                if (nextAttemptToFindValidator != null)
                {
                    _initializeValidatorTimer = new Timer(nextAttemptToFindValidator.Value * 1000) { AutoReset = false };
                    _initializeValidatorTimer.Elapsed += (sender, args) =>  InitializeValidator(device, port, null);
                    _initializeValidatorTimer.Start();
                }
            }
        }

        /// <summary>
        /// A null validator is ignored. BillStacked gets two handlers, and they run in subscription
        /// order: OnBillStacked first, then ReceivedBillFromValidator.
        /// </summary>
        private void SubscribeToValidatorEvents(ICashValidator validator)
        {
            if (validator == null)
            {
                return;
            }

            Logger.Debug("Підписка на події валідатора (" + validator.GetType().Name + ").");

            validator.AcceptingBill += OnValidatorAcceptingBill;
            validator.BillJammed += ValidatorOnBillJammed;
            validator.BillReturned += ValidatorOnBillReturned;
            validator.BillStacked += OnBillStacked;
            validator.BillStacked += ReceivedBillFromValidator;
            validator.BillTransferedToStacker += OnBillTransferedToStacker;
            validator.Busy += ValidatorOnBusy;
            validator.CassetteFull += ValidatorOnCassetteFull;
            validator.CassetteRemoved += ValidatorOnCassetteRemoved;
            validator.Cheated += ValidatorOnCheated;
            validator.Disabled += ValidatorOnDisabled;
            validator.EscrowBill += OnValidatorEscrowBill;
            validator.Failure += ValidatorOnFailure;
            validator.HoldingBill += ValidatorOnHoldingBill;
            validator.Idling += OnValidatorIdle;
            validator.Initializing += OnValidatorInitializing;
            validator.Pause += ValidatorOnPause;
            validator.PowerUp += ValidatorOnPowerUp;
            validator.RejectingBill += ValidatorOnRejectingBill;
            validator.ReturningBill += ValidatorOnReturningBill;
            validator.StackingBill += ValidatorOnStackingBill;
            validator.ValidatorError += ValidatorOnValidatorError;
            validator.NoteHeldInBezel += ValidatorOnNoteHeldInBezel;
            validator.BillDispensed += ValidatorOnBillDispensed;
            validator.BillDispensing += ValidatorOnBillDispensing;
            validator.NoteStored += ValidatorOnNoteStored;
            validator.ErrorDuringPayout += ValidatorOnErrorDuringPayout;
            validator.SmartEmptied += ValidatorOnSmartEmptied;

            validator.HopperJammed += ValidatorHopperJammed;

            validator.PayoutHalted += ValidatorPayoutHalted;

            validator.OnResetedEvent += ValidatorOnResetedEvent;

            validator.VlaidatorBlocked += ValidatorOnVlaidatorBlocked;

            Logger.Debug("Підписка на події валідатора завершена (" + validator.GetType().Name + ")");
        }

        /// <summary>
        /// Logs the first bill in the event, or empty values when the list is empty, then forwards
        /// the same arguments to the dispensed handler so a halted payout is handled like a
        /// completed dispense.
        /// </summary>
        private void ValidatorPayoutHalted(object sender, DispensingBillEventArgs e)
        {
            var bill = e.Bills.FirstOrDefault();
            Logger.Info(($"Видача перервана. Видано: {bill?.UlDenomination} {bill?.ValidatorCurrency}"));
            ValidatorOnBillDispensed(sender, e);
        }

        /// <summary>
        /// After a validator reset, routing and payout bills are reapplied only once
        /// ValidatorNotInitialized is false; errors are logged and not rethrown into the
        /// validator's event.
        /// </summary>
        private void ValidatorOnResetedEvent(object sender, EventArgs e)
        {
            try
            {
                if (!ValidatorNotInitialized)
                {
                    SetBillsRouting();
                    UpdatePayoutAvailableBills();
                }
            }
            catch (Exception exception)
            {
                Logger.Error(exception.Message, exception);
            }
        }
        /// <summary>
        /// Reads type and port from config. An empty type stops with a warning. An empty port only
        /// warns and is passed on as it is, unlike Initialize, which substitutes "-1".
        /// </summary>
        public void InitializeValidator(int? nextAttemptToFindValidator = null)
        {
            var validatorType = DbSettingsConfig.GetConfigValue(KioskConfigParameters.SelectedBillAcceptor);
            var validatorPort = DbSettingsConfig.GetConfigValue(DeviceType.BILL_ACCEPTOR + "ComPort");

            if (string.IsNullOrEmpty(validatorType))
            {
                Logger.Warn("Ініціалізація валідатора неможлива не задано тип валідатора.");
                return;
            }

            if (string.IsNullOrEmpty(validatorPort))
            {
                Logger.Warn("Ініціалізація валідатора неможлива не задано порт валідатора.");
            }

            Validators device = (Validators)Enum.Parse(typeof(Validators), validatorType);
            InitializeValidator(device, validatorPort, nextAttemptToFindValidator);
        }

        /// <summary>
        /// Logs the per-denomination data and the total from the first bill. Any exception while
        /// reading or logging, such as an empty bill list, is caught so that the wait handle is
        /// still set, PAYOUT_SMART_EMPTY is passed to SetErrorType with false, and the state
        /// returns to idle.
        /// </summary>
        private void ValidatorOnSmartEmptied(object sender, DispensingBillEventArgs e)
        {
            Logger.Info("Переміщення банкнот із модулю видачі в стекер завершено");

            try
            {
                LastCashboxPayoutOperationData = Validator.CashboxPayoutOperationData();
                foreach (var modeOperationDataItem in LastCashboxPayoutOperationData)
                {
                    Logger.Info($"{modeOperationDataItem.Denomination} {modeOperationDataItem.Currency} - {modeOperationDataItem.BillsCount} шт.");
                }

                Logger.Info($"Загальна сума переміщення " +
                            $"{e.Bills.FirstOrDefault().UlDenomination} {e.Bills.FirstOrDefault().ValidatorCurrency}");
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
            }

            _moveAllBillsFromPayoutToStackerEvent.Set();

            SetErrorType(PR_ERROR_TYPE.PAYOUT_SMART_EMPTY, false, true);
            SetState(PrState.PR_STATE_IDLE);
            _moveAllBillsFromPayoutToStackerEvent.Set();
        }

        /// <summary>
        /// Stores sorted physical port names joined with a trailing ';', for example COM1 and COM3
        /// give "COM1;COM3;". With no ports the empty string is ignored by UpdateConfig, so the old
        /// value stays.
        /// </summary>
        private void UpdateComPorts()
        {
            var com = new StringBuilder("");

            foreach (var s in SerialPortManager.PhysicalPorts.OrderBy(o => o))
            {
                com.Append(s + ";");
            }

            UpdateConfig(KioskConfigParameters.PhysicalComPort, com.ToString());
        }

        private void UpdatePrinterManagerStatus()
        {
            UpdateConfig(KioskConfigParameters.PrinterManager, Settings.PrintersSettings.UsePrinterManager.ToString());
        }

        /// <summary>
        /// Writes the value only when it is non-empty and differs from the stored one, logging the
        /// old and new values first.
        /// </summary>
        private void UpdateConfig(KioskConfigParameters param, string currentValue)
        {
            var oldvalue = DbSettingsConfig.GetConfigValue(param);

            if (string.IsNullOrEmpty(currentValue))
            {
                return;
            }

            if (currentValue == oldvalue)
            {
                return;
            }

            Logger.InfoFormat(string.Format("Изменен параметр {0} с {1} на {2}", param, oldvalue,
                                            currentValue));
            DbSettingsConfig.AddToKioskConfigSettings(param, currentValue);
        }
        private static void OnPrinterSearchEnded(object sender, EventArgs e)
        {

            var printerFactory = DependencyManager.Resolve<IPrinterFactory>();
            if (printerFactory != null)
                printerFactory.SearchEnded -= OnPrinterSearchEnded;


        }

        /// <summary>
        /// Asks to be initialized in the first priority group.
        /// </summary>
        public InitializePriority InitPriority => InitializePriority.FIRST;

        /// <summary>
        /// CanSearchPrinter stays false until the worker's finally block sets it back, which
        /// includes a 1 s pause.
        /// </summary>
        public void SearchPrinters(int? nextAttemptToFindPrinter = null)
        {
            CanSearchPrinter = false;
            ThreadPool.QueueUserWorkItem(o =>
            {
                AutoSearchPrinters(nextAttemptToFindPrinter);
            });
        }

        /// <summary>
        /// The lock allows only one search at a time. The worker blocks until the connection
        /// manager's initialization handle is signaled, then replaces the printer list with a fresh
        /// search.
        /// </summary>
        public void AutoSearchPrinters(int? nextAttemptToFindPrinter = null)
        {
            lock (_searchPrinter)
            {
                ConnectionManager.InitializationHandle.WaitOne();

                Logger.InfoFormat("Поиск UsePrinterManager = {0}", Settings.PrintersSettings.UsePrinterManager);

                var printerFactory = DependencyManager.Resolve<IPrinterFactory>();
                try
                {
                    // Printers from a previous search are closed and removed before the new
                    // search, so Printers holds only what this search found. An exception that
                    // ClearPrinters lets out skips the search and is caught below.
                    ClearPrinters();
                    // Each found printer is initialized and subscribed, has its state event forced
                    // if not active, is added, and raises a Printers change notification.
                    var printers = printerFactory.SearchPrinters();
                    foreach (var printer in printers)
                    {
                        InitPrinter(printer);
                        RefreshPrinterEvents(printer);
                        Printers.Add(printer);
                        OnPropertyChanged("Printers");
                    }
                    UpdatePrinterManagerStatus();
                }
                catch (Exception ex)
                {
                    // Printer exceptions are logged with their status code; all others are logged
                    // with the message only.
                    var printerEx = ex as PrinterException;
                    if (printerEx != null)
                    {
                        Logger.ErrorFormat("{0}. Статус: {1}", printerEx.Message, printerEx.StatusCode);
                    }
                    else
                    {
                        Logger.ErrorFormat("{0}", ex.Message);
                    }
                }
                finally
                {
                    // With no printers, a PRINTER_NOT_FOUND event is logged and one retry is
                    // scheduled; the retry calls SearchPrinters without a delay, so it cannot
                    // schedule another. PERIPHERAL_ERROR is set unless the terminal may work
                    // without a printer.
                    if (Printers.Count == 0)
                    {
                        EventManager.AddToEventLog(EventSource.GP_PRINTER, EventCode.PRINTER_NOT_FOUND, null);

                        if (nextAttemptToFindPrinter != null)
                        {
                            _autoSearchPrintersTimer = new Timer(nextAttemptToFindPrinter.Value*1000)
                            {
                                AutoReset = false
                            };
                            _autoSearchPrintersTimer.Elapsed += (sender, e) => SearchPrinters();
                            _autoSearchPrintersTimer.Start();
                        }

                        if (!WorkWithoutPrinter)
                        {
		                    SetErrorType(PR_ERROR_TYPE.PERIPHERAL_ERROR, true, true);
                        }
                    }

                    // The pause runs while the lock is still held, so a queued search starts at
                    // least 1 s after this one ends.
                    Thread.Sleep(1000);
                    CanSearchPrinter = true;
                }
            }
        }


        /// <summary>
        /// Null when no denomination is set or it is below MaxPossibleCash; otherwise the excess.
        /// For example, 500 with a maximum of 320 gives 180, and equal values give 0.
        /// </summary>
        public decimal? ChangeAmount
        {
            get
            {
                if (!CurrentDenomination.HasValue ||
                    CurrentDenomination < ClientServiceManager.MaxPossibleCash)
                {
                    return null;
                }

                return CurrentDenomination - ClientServiceManager.MaxPossibleCash;
            }
        }
        #endregion Method

        #region Функции широкого использования

        /// <summary>
        /// Init runs before the handlers are attached, and the printer is registered as a kiosk
        /// device with its model and serial number after that.
        /// </summary>
        private void InitPrinter(IBasePrinter printer)
        {
            var dbManager = DependencyManager.Resolve<IDBKioskDeviceManager>();

            printer.Init();
            printer.CoverStateChanged += PrinterOnCoverStateChanged;
            printer.Error += PrinterOnError;
            printer.PaperFeed += PrinterOnPaperFeed;
            printer.PaperSensorStateChanged += PrinterOnPaperSensorStateChanged;
            printer.PrinterStateChanged += PrinterOnStateChanged;
            dbManager.AddToKioskDevices(DeviceType.PRINTER, printer.ModelName, printer.SerialNumber, string.Empty);
        }

        /// <summary>
        /// Обновляет состояния принтерв путем установки CallPrinterStateChangedEvent.
        /// </summary>
        private static void RefreshPrinterEvents(IPrinter printer)
        {
            // Active printers are skipped; any other printer is made to raise its state event so
            // the handlers see its current state right after the search.
            if (printer.PrinterState == PrinterState.ACTIVE)
                return;

            printer.CallPrinterStateChangedEvent = true;
            printer.CallEvents();
        }

        /// <summary>
        /// Closes each printer and then detaches its handlers. If Close throws a PrinterException,
        /// the handlers stay attached, the error is logged and PERIPHERAL_ERROR may be set. Other
        /// exception types leave the loop before the list is cleared.
        /// </summary>
        private void ClearPrinters()
        {
            foreach (var printer in Printers)
            {
                if (printer != null)
                {
                    try
                    {
                        printer.Close();
                        printer.CoverStateChanged -= PrinterOnCoverStateChanged;
                        printer.Error -= PrinterOnError;
                        printer.PaperFeed -= PrinterOnPaperFeed;
                        printer.PaperSensorStateChanged -= PrinterOnPaperSensorStateChanged;
                        printer.PrinterStateChanged -= PrinterOnStateChanged;
                    }
                    catch (PrinterException ex)
                    {
                        Logger.ErrorFormat("{0}. Статус: {1}", ex.Message, ex.StatusCode);
                        EventManager.AddToEventLog(EventSource.GP_PRINTER, EventCode.PR_CASH_IS_TAKEN_PRINTER_DEVICE_NOT_FOUND, null);

		                if (!WorkWithoutPrinter)
		                {
			                SetErrorType(PR_ERROR_TYPE.PERIPHERAL_ERROR, true, true);
		                }
                    }
                }
            }

            Printers.Clear();
            OnPropertyChanged("Printers");
        }

        /// <summary>
        /// Сохраняет информацию о статистике.
        /// </summary>
        /// <param name="objectId">Идентификатор объекта</param>
        /// <param name="value">Значение</param>
        /// <param name="type">Тип статистики</param>
        private void SaveStatistic(StatisticTypes type, int objectId, decimal value = 1)
        {
            // Does nothing when no statistic accounter resolves; the default value of 1 records a
            // single occurrence.
            StatisticAccounter?.Add(type, objectId, value);
        }
        #endregion
    }
}
