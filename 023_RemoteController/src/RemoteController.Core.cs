/*
 * Runs the kiosk's remote-control module, which keeps a schedule of contacts with the server and
 * carries out the commands the server sends. Initialize reads kiosk properties, hooks screen
 * touches and starts two MTA threads: a status sender that pings the server every pingFrequency
 * seconds, and a controller thread. Uninitialize signals the shared wait handles, joins each
 * thread and closes the handles. Command handlers such as certificate regeneration, validator
 * reinitialization, remote encashment and video download work through an IUpdatesService client
 * and report their outcome by filling the shared command object and calling SetCommandStatus,
 * which retries the send. Services are resolved lazily through DependencyManager and cached in
 * fields.
 */
namespace RemoteController
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Security.Principal;
    using System.ServiceModel;
    using System.Threading;

    using AutoMapper;
    using log4net;
    using Garvifen.BusinessObjects;
    using Garvifen.BusinessObjects.Certificates;
    using Garvifen.BusinessObjects.Commands;
    using Garvifen.BusinessObjects.Exceptions;
    using Garvifen.BusinessObjects.Kiosk;
    using Garvifen.BusinessObjects.PR;
    using Garvifen.Terminal.Modules;
    using Garvifen.Terminal.Modules.CertificateSigningRequest;
    using Garvifen.TerminalServer.UpdatesService;

    using SettingsConfig;
    using Utilities;
    using Utilities.ExtensionHelpers;

    using global::RemoteController.Info;

    using Interfaces;
    using Interfaces.CashValidator;
    using Interfaces.CashValidator.Events;
    using Interfaces.Certificates;
    using Interfaces.DB;
    using Interfaces.DB.Enums;
    using Interfaces.Event;
    using Interfaces.Exceptions;
    using Interfaces.Modules;
    using Interfaces.Network;
    using Interfaces.Network.Loader;
    using Interfaces.PaymentReceiver;
    using Interfaces.PosTerminal;

    using File = System.IO.File;
    using PlannedConnectArgs = Garvifen.BusinessObjects.Kiosk.PlannedConnectArgs;

    internal partial class RemoteController : IRemoteController, IInitializable
    {
        protected static readonly ILog Logger = LogManager.GetLogger("RemoteController");

        /// <summary> Директорія файлів контролеру </summary>
        private string _directoryPath = DispatcherPathProvider.AppFolder;

        /// <summary> Дата следующего выполнения контроллером команды пингования. </summary>
        private DateTime _nextPlannedConnect = DateTime.Now;

        /// <summary> Сигнал для информирования контроллера об изменениях в статусе купюроприемника</summary>
        private ManualResetEvent ValidatorFloated = new ManualResetEvent(false);

        private bool callEventsAsync = true;

        /// <summary>Период обращения контроллера к серверу для получения команд и выполнения хертбитплана.</summary>
        private int pingFrequency = 10;

        /// <summary> Дата следующего выполнения контроллером команды подключения. </summary>
        private DateTime _nextConnectDate = DateTime.Now;

        /// <summary> Дата следующего выполнения контроллером команды получения комманд. </summary>
        private DateTime _nextGetCommands = DateTime.Now;

        /// <summary> Дата следующего выполнения контроллером команды синхронизации времени. </summary>
        private DateTime _nextTimeSynchronize = DateTime.Now;

        /// <summary>Экземпляр класса информации о компьютере.</summary>
        private readonly ComputerInfo _computerInfo = new ComputerInfo();

        /// <summary>Флаг первой отправки версий модулей на сервер помошью команд контроллера.</summary>
        private bool _needSendSoftwareVersion = true;

        /// <summary>Флаг первой отправки статистики транзакций на сервер помошью команды контроллера</summary>
        private bool _needUpdateStatistic = true;

        /// <summary>Объект для блокировки доступа к статусу команды</summary>
        private readonly object _cancelCommandLock = new object();

        /// <summary>Список свойств киоска не требующих обновления при получении статуса RefreshReference</summary>
        private HashSet<string> _immutableKioskComparisonIgnoreList = new HashSet<string>()
        {
            KioskPropertyKeys.LightThreshold.ToString(),
            KioskPropertyKeys.IsLightingActive.ToString(),
            KioskPropertyKeys.Location.ToString()
        };

        /// <summary>Лог прогресу оновлення ПЗ</summary>
        private List<string> _updateProgresLog = new List<string>();
        /// <summary>Хеш останньої доступної версії (зберігається для подальших оновлень в % виконання)</summary>
        private string _availableVersion = string.Empty;
        /// <summary>Прогрес поточної стадії та переданий з команди оновлення.</summary>
        private SoftwareUpdateProgress _updateProgress = new SoftwareUpdateProgress();
        /// <summary>Поточний прогрес автооновлення в %.</summary>
        private int _updateProgressPercentage = -1;

        /// <summary>Создается новый объект типа RemoteController</summary>
        public RemoteController()
        {
            // AsyncOperationManager.CreateOperation captures the SynchronizationContext current at
            // construction. Callbacks posted through asyncOperation therefore run on the thread
            // that built the controller when that thread has a context, and on the thread pool
            // otherwise.
            asyncOperation = AsyncOperationManager.CreateOperation(null);

            // Each event gets a delegate field bound to its raising method. These delegates are
            // built once here instead of each time an event is raised.
            enableReceivePaymentsCallback = EnableReceivePaymentsCallback;
            disableReceivePaymentsCallback = DisableReceivePaymentsCallback;

            kioskPropertiesUpdatedCallback = KioskPropertiesUpdatedCallback;
            playListUpdatedCallback = PlayListUpdatedCallback;
            servicesUpdatedCallback = ServicesUpdatedCallback;
            buttonsInfoUpdatedCallback = ButtonsInfoUpdatedCallback;
            usersUpdatedCallback = UsersUpdatedCallback;
            languagesUpdatedCallback = LanguagesUpdatedCallback;
            statisticsTypesCallback = StatisticsTypesCallback;
            serviceParamsCallback = ServiceParamsCallback;
            skinUpdatedCallback = SkinUpdatedCallback;
            uiResourcesUpdatedCallback = OnUiResourcesCallback;
        }

        /// <summary>
        /// The type's static constructor runs once, before the first instance or static member is
        /// used. It builds a single AutoMapper mapper, shared by all instances, that copies the
        /// local Model.PrinterTypeSettings into the business-object PrinterTypeSettings type.
        /// </summary>
        static RemoteController()
        {
            PrinterTypeMapper = new MapperConfiguration(cfg => cfg.CreateMap<global::RemoteController.Model.PrinterTypeSettings, Garvifen.BusinessObjects.Printers.PrinterTypeSettings>()).CreateMapper();
        }

        #region Properties

        /// <summary>
        /// The lazy properties below all follow this pattern: resolve on first access and cache the
        /// result in a field. If Resolve returns null, nothing is cached, so the next access tries
        /// to resolve again.
        /// </summary>
        private IConnectionManager ConnectionManager
        {
            get
            {
                return connectionManager ?? (connectionManager = DependencyManager.Resolve<IConnectionManager>());
            }
        }

        /// <summary>
        /// This property is static, so its cache is shared by every instance, unlike the
        /// per-instance caches around it.
        /// </summary>
        private static SettingsManager SettingsManager
        {
            get
            {
                return settingsManager ?? (settingsManager = DependencyManager.Resolve<SettingsManager>());
            }
        }

        /// <summary>Локальные настройки киоска.</summary>
        private SettingsConfig.Settings Settings
        {
            get
            {
                // This resolves SettingsManager directly and keeps only its Settings. The static
                // settingsManager cache is not filled by this path.
                return setting ?? (setting = DependencyManager.Resolve<SettingsManager>().Settings);
            }
        }

        private IDBSettingsConfig SettingDbConfig
        {
            get
            {
                return settingDbConfig ?? (settingDbConfig = DependencyManager.Resolve<IDBSettingsConfig>());
            }
        }

        private IMultimediaDownloadManager MultimediaDownloadManager
        {
            get
            {
                return _multimediaDownloadManager ?? (_multimediaDownloadManager = DependencyManager.Resolve<IMultimediaDownloadManager>());
            }
        }

        private IDBCassetteManager CassetteManager
        {
            get
            {
                return cassetteManager ?? (cassetteManager = DependencyManager.Resolve<IDBCassetteManager>());
            }
        }

        private IDBKioskData KioskData
        {
            get
            {
                return kioskData ?? (kioskData = DependencyManager.Resolve<IDBKioskData>());
            }
        }

        protected IDBServiceManager DBServiceManager
        {
            get
            {
                return _dBServiceManager ?? (_dBServiceManager = DependencyManager.Resolve<IDBServiceManager>());
            }
        }

        /// <summary> true - якщо дозволена оффлайн робота, виставлено в настойках та є офлайн сервіси </summary>
        public bool AllowOfflineWork
        {
            get
            {
                // Both conditions must hold. If AllowOfflinePayments is true but the database has
                // no offline services, the result is false, and after a failed planned connect
                // serverAllowReceivePayments is set to false.
                return Settings.AllowOfflinePayments && DBServiceManager.HasOfflineServices;
            }
        }

        /// <summary>
        /// Флаг, определяющий, как будут вызываться события,
        /// согласно этому флагу они будут вызваны через метод
        /// invoke или BeginInvoke
        /// </summary>
        public bool CallEventsAsync
        {
            get
            {
                return callEventsAsync;
            }
            set
            {
                callEventsAsync = value;
            }
        }

        public int PaymentReceiverState { get; set; }

        #endregion

        #region Events

        public event EventHandler DisableReceivePayments;
        public event EventHandler EnableReceivePayments;
        public event EventHandler KioskPropertiesUpdated;
        public event EventHandler PlayListUpdated;
        public event EventHandler<ServiceUpdateEventArgs> ServicesUpdated;
        public event EventHandler ButtonsInfoUpdated;
        public event EventHandler ButtonsTypeUpdated;
        public event EventHandler UsersUpdated;
        public event EventHandler LanguagesUpdated;
        public event EventHandler StatisticsTypeUpdated;
        public event EventHandler ServiceParamsUpdated;
        public event EventHandler<SkinUpdateEventArgs> SkinUpdated;
        public event EventHandler UiResourcesUpdated;
        public event EventHandler TerminalActivitiesUpdated;

        #endregion

        /// <summary>
        /// If the module is already initialized, Uninitialize runs first, so the earlier threads
        /// are stopped and their handles closed before new ones are created. If any step throws,
        /// the error is logged and false is returned without setting isInitialized.
        /// </summary>
        public bool Initialize()
        {
            Logger.Info("Инициализация модуля...");

            if (isInitialized)
            {
                Logger.Info("Модуль уже был проинициализирован");
                Uninitialize();
            }

            try
            {
                // Kiosk properties are read before any event is hooked or thread is created. If
                // this throws, nothing else is set up.
                ReadKioskProperties();

                ApplicationContext contex = DependencyManager.Resolve<ApplicationContext>();

                // If ApplicationContext is not available, touches are never recorded. _touchTime
                // then keeps its previous value in every planned-connect request.
                if (contex != null)
                {
                    contex.ScreenTouched += WindowOnScreenTouched;
                }

                // All three handles start unsignaled. While _pauseCommandExecutingEvent stays
                // reset, the status sender blocks indefinitely on it and does no pinging or work
                // checks.
                controllerEvent = new ManualResetEvent(false);
                _pauseCommandExecutingEvent = new ManualResetEvent(false);
                _shutdownCommandExecutingEvent = new ManualResetEvent(false);
                // Both threads are created and configured before either starts, so a failure here
                // leaves no thread running. The status sender is started first.
                statusSenderThread = new Thread(StatusSenderThread) { Name = "StatusSender" };
                statusSenderThread.SetApartmentState(ApartmentState.MTA);
                controllerThread = new Thread(RemoteControllerThread) { Name = "RemoteController" };
                controllerThread.SetApartmentState(ApartmentState.MTA);

                statusSenderThread.Start();
                controllerThread.Start();
            }
            catch (Exception e)
            {
                Logger.Error(e);
                return false;
            }

            // This is reached only after both threads have started without an exception.
            isInitialized = true;

            Logger.Info("Инициализация модуля выполнена");
            return true;
        }

        private void WindowOnScreenTouched(object sender, EventArgs e)
        {
            // This plain write from the event handler records the time that DoPlannedConnect sends
            // as LastTouchDate.
            _touchTime = DateTime.Now;
        }

        /// <summary>
        /// Exceptions are logged and not rethrown, so callers such as Initialize continue after a
        /// failed shutdown.
        /// </summary>
        public void Uninitialize()
        {
            Logger.Info("Деинициализация модуля...");
            try
            {
                if (isInitialized)
                {
                    // The shutdown handle ends the status sender's while condition. The pause
                    // handle releases its infinite wait, which would otherwise never return and
                    // would stall the join. A thread parked on the pause gate wakes, runs one more
                    // iteration (a planned connect if connected, then the work check), and then
                    // sees shutdown and exits.
                    controllerEvent.Set();
                    _shutdownCommandExecutingEvent.Set();
                    _pauseCommandExecutingEvent.Set();

                    // The joins run only when both threads are still alive. If either has already
                    // ended, neither thread is joined or aborted, and execution goes straight to
                    // closing the handles.
                    if(controllerThread != null
                        && controllerThread.IsAlive
                        && statusSenderThread != null
                        && statusSenderThread.IsAlive)
                    {
                        // Each join waits up to 5000 ms, so shutdown can take about ten seconds
                        // before Thread.Abort is used on a thread that has not finished.
                        if (!controllerThread.Join(5000))
                        {
                            Logger.Info($"{nameof(RemoteControllerThread)} не завершив своє виконання після 5 сек очікування завершуємо його примусово.");
                            controllerThread.Abort();
                        }

                        if (!statusSenderThread.Join(5000))
                        {
                            Logger.Info($"{nameof(StatusSenderThread)} не завершив своє виконання після 5 сек очікування завершуємо його примусово.");
                            statusSenderThread.Abort();
                        }
                    }

                    // Closed handles cannot be reused. The next Initialize creates fresh ones.
                    controllerEvent.Close();
                    _shutdownCommandExecutingEvent.Close();
                    _pauseCommandExecutingEvent.Close();

                    // The null-conditional calls cover runs in which these objects were never
                    // created.
                    _dotNetCodeRunner?.Dispose();
                    _referenceManager?.Dispose();

                    isInitialized = false;

                    Logger.Info("Деинициализация модуля выполнена");
                }
                else
                {
                    Logger.Info("Модуль еще не был проинициализирован");
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }

        public bool IsInitialized
        {
            get
            {
                return isInitialized;
            }
        }

        /// <summary>Перегенерация сертификата.</summary>
        private void GenerateCertificate(IUpdatesService client, KioskCommand kioskCommand)
        {
            // Flow of this method: read user_id and kiosk_id from the command arguments and
            // require a bill validator. Build a 2048-bit CSR for the kiosk, then send the CSR PEM
            // with the hardware serials and the old certificate serial. Import the returned
            // certificate, re-key the database and the payment signing keys, report success and
            // shut the dispatcher down. Failures are reported through the shared command object.
            Logger.InfoFormat("Перерегистрация в системе... Обьем трафика до начала операции: {0}", ConnectionManager.CurrentInterfaceTrafficUsage);

            // These services are resolved before the try block. An exception here is not caught by
            // this method's handler, and no command status is sent for it.
            var dbEventManager = DependencyManager.Resolve<IDBEventManager>();
            var cashValidator = DependencyManager.Resolve<IPaymentsReceiver>().Validator;
            var dbManager = DependencyManager.Resolve<IDBManager>();
            var certificateManager = DependencyManager.Resolve<ICertificateManager>();

            try
            {
                // user_id is converted with ToInt. kiosk_id is kept as a string because it is
                // passed as text to AddPrivateKeyToCertificate and ImportFromPFX, and it is
                // converted to int separately for the CSR and the server arguments.
                var args = new KioskArguments(kioskCommand.RawArgs);

                int userId = args["user_id"].ToInt();
                string kioskId = args["kiosk_id"];

                // The serial is read before the new certificate is imported and is sent as
                // CertificateSerial. When it is empty, the event-log text leaves out the "previous
                // serial" part.
                string oldCertificateSerial = Certificates.Current.SerialNumber;
                string windowsSerial = Win32Helper.WindowsProductKey;

                // Without a validator, no CSR is built and nothing is sent to the server. Only a
                // failed status is reported, and only when a current command exists.
                if (cashValidator == null)
                {
                    Logger.InfoFormat("Перерегистрация невозможна. Купюрник не найден.");
                    if (command != null)
                    {
                        command.ErrorMessage = "Перерегистрация невозможна. Купюрник не найден.";
                        command.ExecutedSuccess = false;
                        SetCommandStatus(client);
                    }

                    return;
                }

                // Null serials become empty strings, and whitespace is trimmed, so " ABC123 " is
                // sent as "ABC123".
                string hddSerialNumber = (WmiQuery.GetHddSerialNumber ?? string.Empty).Trim();
                string validatorSerialNumber = (cashValidator.SerialNumber ?? string.Empty).Trim();

                int kioskIdInt = kioskId.ToInt();
                // The csr object is kept locally and later passed with the server's reply to
                // AddPrivateKeyToCertificate. Only its PEM text goes into the request.
                CSR csr = CertificateSigningRequestHelper.GenerateCSR(kioskIdInt, 2048);
                CertificateGenerationArgs crtArgs = new CertificateGenerationArgs()
                {
                    KioskID = kioskIdInt,
                    UserID = userId,
                    CertificateSerial = oldCertificateSerial,
                    WindowsSerial = windowsSerial,
                    BillAcceptorSerialNumber = validatorSerialNumber,
                    HddSerialNumber = hddSerialNumber,
                    CsrPem = csr.CsrPem
                };
                byte[] bytes = client.GenerateCertificate(crtArgs);

                // When the server returns null, nothing is imported, no status is sent and the
                // dispatcher keeps running. The method simply returns.
                if (bytes != null)
                {
                    var certificate = Certificates.ImportFromPFX(CertificateSigningRequestHelper.AddPrivateKeyToCertificate(bytes, kioskId, csr), kioskId);
                    // The client parameter is replaced with a new UpdatesService from
                    // ConnectionManager. The success status below is sent through this new client,
                    // not the one that carried the CSR request.
                    client = ConnectionManager.UpdatesService;
                    dbEventManager.AddToEventLog(EventSource.Terminal, EventCode.TerminalRegistered, string.Format("Пользователь: userId = {0}.{1}", userId, String.IsNullOrEmpty(oldCertificateSerial) ? string.Empty : " Предыдущий серийный номер сертификата: " + oldCertificateSerial));
                    try
                    {
                        // The database password is changed using the new certificate. On
                        // SqliteCryptoExeption the database is recreated with Recreate(false) and
                        // the event is logged as a deleted database, and registration still
                        // continues.
                        dbManager.ChangePassword(certificate);
                        dbEventManager.AddToEventLog(EventSource.DBManager, EventCode.DBEncrypted);
                    }
                    catch (SqliteCryptoExeption e)
                    {
                        Logger.Error(e, e);
                        dbEventManager.AddToEventLog(EventSource.DBManager, EventCode.DBWithErrorWasDeleted, "БД будет пересоздана.");
                        dbManager.Recreate(false);
                    }

                    try
                    {
                        // A failure while replacing the payment-signing keys is only logged. The
                        // command is still reported as successful and the dispatcher still shuts
                        // down.
                        certificateManager.ClearSignKeys();
                        certificateManager.GenerateNewKeys(certificate, true);
                    }
                    catch (Exception exeption)
                    {
                        Logger.Error($"Помилка під час генерації ключів підпису платежів.\n{exeption.Message}", exeption);
                    }

                    Logger.Info("Перерегистрация в системе закончена");
                    if (command != null)
                    {
                        command.ExecutedSuccess = true;
                        SetCommandStatus(client);
                    }

                    // The dispatcher is shut down only after SetCommandStatus has returned, so the
                    // server receives the result before the process exits.
                    DispatcherController.ShutdownDispatcher(ExitReason.Kiosk, true);
                }
            }
            catch (Exception e)
            {
                // Errors from parsing, CSR generation, the server call or the import are reported
                // with the exception message. If SetCommandStatus itself fails after its retries,
                // that exception leaves this handler.
                Logger.Error(e);
                if (command != null)
                {
                    command.ExecutedSuccess = false;
                    command.ErrorMessage = e.Message;
                    SetCommandStatus(client);
                }
            }
        }

        /// <summary>Переинициализация валидатора.</summary>
        private void ReinitializeValidator(IUpdatesService client, KioskCommand kioskCommand)
        {
            // Flow of this method: parse the unlock flag. If no validator exists, try to
            // initialize one once. Refuse to run while money is being received, optionally unlock,
            // then close and reopen the validator with a 500 ms gap. Outcomes go to the server
            // through the shared command and SetCommandStatus.
            try
            {
                Logger.InfoFormat("Выполнение команды реинициализации купюроприемника");
                var paymentsReceiver = DependencyManager.Resolve<IPaymentsReceiver>();
                var validator = paymentsReceiver.Validator;

                bool unlockValidator = false;
                try
                {
                    // Only the exact value "1" enables unlocking. A missing key or an argument
                    // parse error is logged, and the flag stays false.
                    unlockValidator = new KioskArguments(kioskCommand.RawArgs)["unlock_validator"] == "1";
                }
                catch (Exception ex)
                {
                    Logger.Error("Помилка при розборі аргументів команди", ex);
                }

                if (validator == null)
                {
                    Logger.Warn("Не знайдно купюроприймач, спроба підключитися до купюроприймача...");
                    // Only one reconnection attempt is made. If the validator is still missing,
                    // the command is reported as failed and the method returns.
                    paymentsReceiver.InitializeValidator();
                    validator = paymentsReceiver.Validator;
                    
                    if (validator == null)
                    {
                        Logger.Warn("Спроба підключення до купюроприймача не вдала.");
                        if (command != null)
                        {
                            command.ExecutedSuccess = false;
                            command.ErrorMessage = "Не знайдено купюроприймач.";
                            SetCommandStatus(client);
                        }
                        return;
                    }

                    if (unlockValidator)
                    {
                        Logger.Info("Розблокування купюроприймача.");
                        validator.UnlockValidator();
                    }
                }

                // Throwing here sends the command to the catch block, so the server receives this
                // message and the validator is not closed.
                if(validator.IsReceivingMoney)
                {
                    throw new InvalidOperationException("Выполнение команды невозможно, купюроприемник работает с деньгами");
                }

                if (unlockValidator)
                {
                    Logger.Info("Розблокування купюроприймача.");
                    validator.UnlockValidator();
                }

                validator.Close();
                // The validator is closed, the thread waits 500 ms, and the validator is reopened.
                // This blocks the calling thread for the duration.
                Thread.Sleep(500);
                validator.Open();
                if (command != null)
                {
                    command.ExecutedSuccess = true;
                    SetCommandStatus(client);
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
                if (command != null)
                {
                    command.ExecutedSuccess = false;
                    command.ErrorMessage = e.Message;
                    SetCommandStatus(client);
                }
            }
        }

        private IWorkChecker WorkChecker
        {
            get
            {
                // This uses the same lazy resolve-and-cache pattern as the properties in the
                // Properties region.
                return _workChecker ?? (_workChecker = DependencyManager.Resolve<IWorkChecker>());
            }
        }
        #region Private methods

        /// <summary>
        /// Поток, пингующий сервер и выполняющий свои действия согласно своим расписаниям.
        /// </summary>
        private void StatusSenderThread()
        {
            // When the kiosk starts without a connection and offline work is allowed, payments are
            // permitted at once instead of waiting for the first failed planned connect.
            if (!ConnectionManager.IsConnected && AllowOfflineWork)
            {
                serverAllowReceivePayments = true;
            }

            // Each pass waits up to pingFrequency seconds (10 by default) on the shutdown handle.
            // A timeout starts an iteration, and a signal ends the loop. pingFrequency is read on
            // every pass, so a change applies from the next wait.
            while (!_shutdownCommandExecutingEvent.WaitOne(TimeSpan.FromSeconds(pingFrequency)))
            {
                // With Timeout.Infinite, WaitOne returns only once the pause handle is signaled,
                // and then it returns true. This acts as a gate: while the handle is reset, the
                // thread parks here and runs nothing.
                if (_pauseCommandExecutingEvent.WaitOne(Timeout.Infinite))
                {
                    if (ConnectionManager.IsConnected)
                    {
                        ExecuteAction(DoPlannedConnect);
                    }
                    else
                    {
                        Logger.InfoFormat("Подключение к серверу невозможно из-за отсуствия соединения");
                    }
                }

                // The work check runs on every pass after the gate, whether or not the kiosk is
                // connected.
                WorkChecker.CheckIfTerminalIsWorking();
            }
        }

        private void DoPlannedConnect()
        {
            // Both dates must be in the past. _nextPlannedConnect advances after every successful
            // connect. Both dates are pushed forward by PingFrequencyAfterError seconds after a
            // failure. Example: a success at 12:00:00 with pingFrequency 10 sets the next allowed
            // connect to 12:00:10.
            if (_nextConnectDate < DateTime.Now
                && _nextPlannedConnect < DateTime.Now)
            {
                // The using block disposes the client on normal exit and also when the failure
                // path rethrows.
                using (var client = ConnectionManager.UpdatesService)
                {
                    Logger.InfoFormat("Плановый выход на связь... Обьем трафика до начала операции: {0}", ConnectionManager.CurrentInterfaceTrafficUsage);

                    // MachineName is filled from the process account's Windows identity name.
                    // UserId is that account's SID string, or null when the identity has no SID.
                    var identity = WindowsIdentity.GetCurrent();
                    var args = new PlannedConnectArgs(CassetteManager.LastOpenCassetteId)
                                   {
                                       KioskTimeUtc = DateTime.UtcNow,
                                       ComputerInfo = _computerInfo.CurrentData,
                                       LastTouchDate = _touchTime,
                                       MachineName = identity.Name,
                                       UserId = identity.User == null ? null : identity.User.Value
                                   };
                    string balance = null;
                    string cellData = null;
                    string phoneNumber = null;

                    Interfaces.Network.INetworkInterface currentInterface = ConnectionManager.CurrentInterface;

                    // Without a current interface, the network fields keep their defaults, and
                    // balance, cell data and phone number stay null.
                    if (currentInterface != null)
                    {
                        args.NetworkInterfaceType = (byte)currentInterface.Type;
                        args.NetworkInterfaceName = currentInterface.Name;
                        args.SignalQuality = currentInterface.SignalQuality;

                        args.ModemSignalQuality = currentInterface.SignalQuality;
                        balance = currentInterface.Balance;
                        cellData = currentInterface.LocationData;

                        phoneNumber = currentInterface.PhoneNumber;
                    }

                    // Balance and cell data are sent only when they differ from the values
                    // remembered from the previous connect. The remembered value is updated before
                    // the server call. Example: balance "5.00" on two successive connects sends
                    // "5.00" the first time and null the second.
                    if (_savedBalance != balance)
                    {
                        args.Balance = balance;
                        _savedBalance = balance;
                    }

                    if (_savedCellData != cellData)
                    {
                        args.CellData = cellData;
                        _savedCellData = cellData;
                    }

                    // The phone number is sent only when it is non-empty and has changed. An empty
                    // reading never replaces the remembered number.
                    if (!String.IsNullOrEmpty(phoneNumber) && _phoneNumber != phoneNumber)
                    {
                        args.PhoneNumber = phoneNumber;
                        _phoneNumber = phoneNumber;
                    }

                    if (Settings.DeviceSettings.UsePosTerminal)
                    {
                        var posTerminal = DependencyManager.Resolve<IPosPaymentManager>();

                        // Відкриття POS-термінала, якщо він ще не відкритий.
                        if (String.IsNullOrEmpty(posTerminal.LastSerial) && !posTerminal.IsBusy)
                        {
                            posTerminal.Open(false, false);
                        }

                        // The kiosk device record is looked up by the POS terminal's last known
                        // serial.
                        var kioskDevice = DependencyManager.Resolve<IDBKioskDeviceManager>().GetKioskDevicesBySerial(12, posTerminal.LastSerial);

                        // PosSerialNumber is set to empty only when there is no device record, no
                        // known serial, and a further Open attempt fails. Because of short-circuit
                        // evaluation, that Open runs only when the first two conditions hold.
                        if (kioskDevice == null && String.IsNullOrEmpty(posTerminal.LastSerial) && !posTerminal.Open(false, false))
                        {
                            args.PosSerialNumber = string.Empty;
                        }
                        else
                        {
                            // If the device's last interaction is at least 15 minutes old, the
                            // terminal is reopened and its serial is sent only if Open succeeds.
                            // Example: last interaction at 10:00 UTC and now 10:20 gives 10:15 <=
                            // 10:20, so this branch runs.
                            if (kioskDevice != null
                                && kioskDevice.LastInteractionTime != null
                                && kioskDevice.LastInteractionTime.Value.AddMinutes(15) <= DateTime.UtcNow)
                            {
                                if (posTerminal.Open(false, false))
                                {
                                    posTerminal.Open(false, false);
                                    args.PosSerialNumber = posTerminal.LastSerial;
                                }
                            }

                            // If the interaction is within 15 minutes, the serial is sent after a
                            // successful Open. At exactly 15 minutes both branches match. With no
                            // device record or no interaction time, neither branch sets
                            // PosSerialNumber.
                            if (kioskDevice != null
                                && kioskDevice.LastInteractionTime != null
                                && kioskDevice.LastInteractionTime.Value.AddMinutes(15) >= DateTime.UtcNow
                                && posTerminal.Open(false, false))
                            {
                                args.PosSerialNumber = posTerminal.LastSerial;
                            }
                        }
                    }
                    PlannedConnectResult result = null;
                    try
                    {
                        result = client.DoPlannedConnect(args);
                        // A null reply is turned into an exception so that it goes through the
                        // same failure path as a communication error.
                        if (result == null)
                        {
                            throw new Exception("DoPlannedConnect повернув null.");
                        }
                    }
                    catch (Exception)
                    {
                        // On failure, payment permission falls back to AllowOfflineWork, both
                        // schedule dates move PingFrequencyAfterError seconds ahead, and the
                        // exception is rethrown to the caller.
                        serverAllowReceivePayments = AllowOfflineWork;
                        _nextConnectDate = _nextPlannedConnect = DateTime.Now.AddSeconds(PingFrequencyAfterError);
                        Logger.Error("Не вдалося отримати PlannedConectResult. Переводимо термінал у неробочий стан.");
                        Logger.Warn("Наступний вихід на зв'язок: " + _nextPlannedConnect.ToString("HH:mm:ss"));
                        throw;
                    }

                    // Technical-break services from the server's reply are applied after every
                    // successful connect.
                    SetTechnicalBreaks(result?.TechnicalBreaksServices);

                    Logger.InfoFormat("Плановый выход на связь успешен. Обьем трафика после завершения операции: {0}", ConnectionManager.CurrentInterfaceTrafficUsage);
                }
                // This is reached only after a successful connect, because the failure path
                // rethrows before it.
                _nextPlannedConnect = DateTime.Now.AddSeconds(pingFrequency);
            }
        }

        /// <summary>
        /// Поток обслуживающий обращения контролера к серверу для синхронизации системных часов с временем сервера
        /// </summary>
        public void TimeSynchronizerThread(object sender, EventArgs eventArgs)
        {
            // This method runs synchronously on the thread that raises the event. When there is no
            // connection, it throws CommunicationException to that caller instead of logging.
            if (ConnectionManager.IsConnected)
            {
                Action syncAction = ForceSynchronizeTime;
                try
                {
                    // While _isShutdownWithTimeChanging is set, neither the time zone nor the
                    // clock is changed.
                    if (!_isShutdownWithTimeChanging)
                    {
                        // The time zone is adjusted before the clock is set.
                        SyncTimeZone(); //Подстройка таймозоны
                        syncAction();
                    }
                }
                catch (StatusCodeException ex)
                {
                    //статусы кода, возвращенные сервером
                    Logger.Error(ex.Message);
                    // Only server status-code failures increase _abortiveAttemptsCount, and
                    // ForceSynchronizeTime resets it to 0 on success. Communication and timeout
                    // errors are only logged. Any other exception propagates to the event raiser.
                    _abortiveAttemptsCount++;
                }
                catch (CommunicationException e)
                {
                    Logger.Info("Отправка данных неуспешна, повтор через 10 секунд", e);
                }
                catch (TimeoutException)
                {
                    Logger.Info("Отправка данных неуспешна (таймаут), повтор через 30 секунд");
                }
            }
            else
            {
                throw new CommunicationException("Сервис синхронизации недоступен");
            }
        }

        /// <summary>
        /// Синхронизирует системное время по времени сервера 
        /// </summary>
        private void ForceSynchronizeTime()
        {
            Logger.InfoFormat("Синхронизация времени с сервером... Обьем трафика до начала операции: {0}", ConnectionManager.CurrentInterfaceTrafficUsage);
            using (IUpdatesService client = ConnectionManager.UpdatesService)
            {
                // The server's time is copied field by field into SYSTEMTIME, with no time-zone
                // conversion in this method. Convert.ToInt16 fits every field, since the year is
                // at most 9999.
                DateTime newTime = client.SynchronizeTime();
                Logger.InfoFormat("Время на сервере: {0}", newTime);
                SystemTime.SYSTEMTIME st = new SystemTime.SYSTEMTIME()
                {
                    year = Convert.ToInt16(newTime.Year),
                    month = Convert.ToInt16(newTime.Month),
                    day = Convert.ToInt16(newTime.Day),
                    hour = Convert.ToInt16(newTime.Hour),
                    minute = Convert.ToInt16(newTime.Minute),
                    second = Convert.ToInt16(newTime.Second),
                    milliseconds = Convert.ToInt16(newTime.Millisecond)
                };
                // The previous sync time is kept only so the log line can show the old and new
                // values together.
                DateTime oldTimeUpdateDate = _timeUpdateDate;

                SystemTime.SetSystemTime(ref st);
                // The new sync time is taken after the clock is set, so it reflects the adjusted
                // clock.
                _timeUpdateDate = DateTime.Now;

                Logger.InfoFormat("Время предыдущей синхронизации {0}. Установленное время последней синхронизации {1}", oldTimeUpdateDate, _timeUpdateDate);

                Logger.Info("Синхронизация времени с сервером успешно выполнена");
                // The failure counter is reset only after the clock has been set successfully.
                _abortiveAttemptsCount = 0;
            }
            Logger.InfoFormat("Синхронизация времени с сервером. Обьем трафика после завершения операции: : {0}", ConnectionManager.CurrentInterfaceTrafficUsage);
        }

        /// <summary>
        /// Метод по выполнению удаленной инкассации купюроприемника.
        /// </summary>
        private void PerformRemoteEncashment(IUpdatesService client, KioskCommand kioskCommand)
        {
            // The method waits through DefaultPageWaiter before touching the validator.
            DefaultPageWaiter.Wait(null, 5);
            ICashValidator validator = null;
            try
            {
                validator = PaymentsReceiver?.Validator;

                KioskArguments args = new KioskArguments(kioskCommand.RawArgs);
                int userId = args["user_id"].ToInt();
                string isPartialEncashment = args["is_partial_encashment"];

                // executePayout is true when the validator supports payout and
                // is_partial_encashment is empty, missing or "1". Example: "0" gives false, which
                // selects the full-encashment path that first moves payout bills to the stacker.
                bool executePayout = validator != null && validator.IsPayout && (string.IsNullOrEmpty(isPartialEncashment) || isPartialEncashment == "1");

                Logger.Info(($"Виконання віддаленої {(executePayout ? "часткової" : "повної")} інкасації, код користувача = {userId}."));

                bool needPrint = false;
                // The payout bill list is refreshed before CanPayout is checked below.
                PaymentsReceiver.UpdatePayoutAvailableBills();

                // Full encashment on a payout-capable validator first empties the payout store
                // into the cashbox, but only when a payout is currently possible.
                if (validator != null && validator.IsPayout && !executePayout && PaymentsReceiver.CanPayout)
                {
                    // When the cashbox is full, the bills cannot be moved. An error is recorded
                    // and encashment still continues.
                    if (validator.CurrentState != Interfaces.CashValidator.Enums.ValidatorState.CashboxFull)
                    {
                        if (PaymentsReceiver.MoveAllBillsFromPayoutToStacker(out var err, PrState.StacknowledgeAll))
                        {
                            // The handle is reset before subscribing because the finally block
                            // always leaves it signaled. Without the reset, an earlier run's
                            // signal would end this wait immediately.
                            ValidatorFloated.Reset();
                            validator.SmartEmptied += Validator_SmartEmptied;
                            // The wait lasts up to six minutes for SmartEmptied. On timeout, a
                            // message is appended and the method goes on to the encashment anyway.
                            if (!ValidatorFloated.WaitOne(TimeSpan.FromMinutes(6)))
                            {
                                kioskCommand.ErrorMessage += "Таймаут при очікуванні операції переміщення банкнот." + Environment.NewLine;
                                needPrint = true;
                            }
                        }
                        else
                        {
                            command.ErrorMessage += err + Environment.NewLine;
                            needPrint = true;
                        }
                    }
                    else
                    {
                        command.ErrorMessage += "Неможливо провести повну інкасацію так як касета заповнена." + Environment.NewLine;
                        needPrint = true;
                    }
                }

                // Any move error is reported as a failed status before the encashment runs. A
                // second status follows at the end of the method.
                if (needPrint)
                {
                    command.ExecutedSuccess = false;
                    SetCommandStatus(client);
                }

                if (EncashmentManager != null)
                {
                    // The encashment's result comment, or a default text when it is empty, is
                    // thrown as ArgumentException so the catch block records it as the error
                    // message.
                    var result = EncashmentManager.PerformRemoteEncash(userId, executePayout);
                    if (!result.Result)
                    {
                        throw new ArgumentException(result.Comment.ForceDefaultIfNullOrEmpty("Інкасація не проведена."));
                    }
                    command.ExecutedSuccess = true;
                }
                else
                {
                    Logger.Warn("Не знайдено EncashmentManager.");
                    // In this branch ExecutedSuccess is not changed; only the message is set.
                    command.ErrorMessage = "Не знайдено EncashmentManager.";
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);

                if (command != null)
                {
                    command.ExecutedSuccess = false;
                    // The error text is appended rather than replaced, so earlier bill-move
                    // messages stay in the report.
                    command.ErrorMessage += e.Message;
                }
            }
            finally
            {
                // The handler is unsubscribed on every exit path. Setting the handle releases any
                // waiter and leaves it signaled for the next Reset.
                if (validator != null)
                {
                    validator.SmartEmptied -= Validator_SmartEmptied;
                }
                ValidatorFloated.Set();
            }

            Logger.InfoFormat("Віддалена інкасація завершена");
            // The final status is sent for every outcome that reaches this point, including after
            // the catch block.
            SetCommandStatus(client);
        }

        private void Validator_SmartEmptied(object sender, DispensingBillEventArgs e)
        {
            // The handler unsubscribes itself, so it acts once per subscription, and then it wakes
            // the thread waiting on ValidatorFloated.
            Logger.Info("Проведення інкасації...");
            var validator = PaymentsReceiver?.Validator;
            if (validator != null)
            {
                validator.SmartEmptied -= Validator_SmartEmptied;
            }
            ValidatorFloated.Set();
        }

        /// <summary>Отправляет статус успешного выполнения указанной в параметрах команды на сервер.</summary>
        /// <param name="client">Клиент сервиса обновлений.</param>
        private void SetCommandStatus(IUpdatesService client)
        {
            // With no current command, nothing is sent.
            if (command == null)
            {
                return;
            }

            // If this command was already reported to the server as cancelled, it is not reported
            // again. An id of 0 never matches because of the first check.
            if (_cancelStatusSentCommandId != 0 && _cancelStatusSentCommandId == command.KioskCommandID)
            {
                Logger.InfoFormat("Статус команди #{0} вже відправлено як скасований, пропускаємо відправку.", command.KioskCommandID);
                return;
            }

            // The send is tried once plus up to three retries, 5 s apart. count goes 1, 2, 3 with
            // a sleep after each failure; the fourth failure makes count 4, which is greater than
            // 3, so the exception is rethrown after about 15 s of waiting.
            int count = 0;
            while (true)
            {
                try
                {
                    // ExecutedTime is refreshed before each attempt, so the server receives the
                    // time of the attempt that got through.
                    command.ExecutedTime = DateTime.UtcNow;
                    Logger.InfoFormat("Попытка #{2} отсылки статуса команды ({1}) на сервер... Обьем трафика до начала операции: {0}", ConnectionManager.CurrentInterfaceTrafficUsage, command.KioskCommandID, count + 1);
                    client.SetCommandStatus(command);
                    Logger.InfoFormat("Попытка #{2} отсылки статуса ({1}) команды на сервер успешна. Обьем трафика после завершения операции: {0}", ConnectionManager.CurrentInterfaceTrafficUsage, command.KioskCommandID, count + 1);
                }
                catch (Exception e)
                {
                    Logger.Error(e.Message, e);
                    if (++count <= 3)
                    {
                        Thread.Sleep(5000);
                    }
                    else
                    {
                        throw;
                    }
                    continue;
                }
                break;
            }
        }

        /// <summary>
        /// Обновление видео-роликов на киоске
        /// </summary>
        /// <param name="client">Клиент сервиса обновлений</param>
        private void DownloadFilm(IUpdatesService client)
        {
            Logger.InfoFormat("Загрузка видео-ролика с сервера...  Обьем трафика до начала операции: {0}", ConnectionManager.CurrentInterfaceTrafficUsage);
            // The status is preset to success with no error, so a download that completes without
            // an exception is reported as successful.
            if (command != null)
            {
                command.ExecutedTime = DateTime.UtcNow;
                command.ExecutedSuccess = true;
                command.ErrorMessage = null;
            }
            try
            {
                // The command's cancellation token is passed to the download logic. Cancellation
                // is rethrown below and no status is sent for it.
                var downloadFilm = new DownloadFilmLogic(command, client)
                {
                    CancellationToken = CommandCancellationToken
                };
                downloadFilm.Execute();
            }
            catch (OperationCanceledException)
            {
                //Проброс
                throw;
            }
            catch (Exception e)
            {
                // Other errors mark the command as failed with the exception message. The status
                // is still sent below.
                Logger.Error(e);
                if (command != null)
                {
                    command.ExecutedSuccess = false;
                    command.ErrorMessage = e.Message;
                }
            }
            Logger.InfoFormat("Загрузка видео-ролика с сервера завершена.  Обьем трафика после завершения операции: {0}", ConnectionManager.CurrentInterfaceTrafficUsage);
            // The status is sent once the download has finished or failed, but not after a
            // cancellation.
            if (command != null)
            {
                command.ExecutedTime = DateTime.UtcNow;
                Logger.InfoFormat("Отсылка статуса команды на сервер... Обьем трафика до начала операции: {0}", ConnectionManager.CurrentInterfaceTrafficUsage);
                SetCommandStatus(client);
                Logger.InfoFormat("Отсылка статуса команды на сервер успешна. Обьем трафика после завершения операции: {0}", ConnectionManager.CurrentInterfaceTrafficUsage);
            }
        }

        #endregion
    }
}
