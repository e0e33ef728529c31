/*
 * Keeps a kiosk's link to its server alive by ranking local LAN adapters and dial-up modems,
 * pinging the server through a shared KioskApiClient, and switching or redialing interfaces when
 * the ping fails. Initialize builds the interface list, applies saved priorities and takes a
 * snapshot of the default routes. Start then waits for initialization and arms the
 * connection-check, priority-check and traffic timers, each of which restarts itself only after
 * its work is done. Every check ends up in CheckAndConnect, which is serialized by a lock and a
 * reset event, tries interfaces in list order, can rewrite host routes, and passes its result to
 * UpdateState, which raises the connection and payment events. Uninitialize waits for a running
 * check, stops the timers, records traffic and restores the saved routes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Timers;
using DotRas;
using Interfaces;
using Interfaces.DB;
using Interfaces.DB.Enums;
using Interfaces.Modules;
using Interfaces.Network;
using Interfaces.Network.Clients;
using Interfaces.Network.Enums;
using Interfaces.Network.Event;
using Microsoft.Win32;
using Network.Data;
using Network.NetworkInterfaces;
using Network.PPP;
using Network.ServiceClients;
using Network.ServiceClients.Model;
using Newtonsoft.Json;
using NetFwTypeLib;
using log4net;
using Garvifen.BusinessObjects.Enums;
using Garvifen.BusinessObjects.Exceptions;
using Garvifen.Terminal.Modules.Events;
using SettingsConfig.PPPSettings;
using SettingsConfig.Sections;
using Timer = System.Timers.Timer;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.ServiceModel;
using System.Text;
using System.Text.RegularExpressions;
using DotRas;
using Interfaces.Network.Clients;
using log4net;
using Network.Data;
using Network.NetworkInterfaces;
using Network.PPP;
using Network.ServiceClients;
using Network.ServiceClients.Model;
using Newtonsoft.Json;
using Garvifen.BusinessObjects.Exceptions;
using Garvifen.TerminalServer.EventsService;
using Garvifen.TerminalServer.PaymentsService;
using Garvifen.TerminalServer.TerminalService;
using Garvifen.TerminalServer.UpdatesService;
using SettingsConfig;
using SettingsConfig.Sections;
using Utilities;
using Polly.Retry;
using Polly;
using Utilities.ExtensionHelpers;

namespace Network
{
    /// <summary>
    /// Implements the connection, initialization and communicator contracts. Every server-facing
    /// service property below returns the same KioskApiClient instance, so replacing that instance
    /// changes all of them at once.
    /// </summary>
    internal class ConnectionManager : IConnectionManager, IInitializable, Network.Interfaces.IConnectionCommunicator, INotifyPropertyChanged
    {
        #region Fields
        #region Private fields

        private static readonly ILog Logger = LogManager.GetLogger("ConnectionManager");

        /// <summary>
        /// Set when the last CheckAndConnect ended without a server connection. A second failure in
        /// a row forces a full reconnect even if some interface still reports Connected.
        /// </summary>
        private bool _previousConnectFailed;
        private bool _isConnected;

        /// <summary>
        /// Becomes true the first time WriteRouteData gets past its UAC check. RestoreInitialRoutes
        /// does nothing unless it is set, so routes are only put back after this instance has
        /// changed them.
        /// </summary>
        private bool _isRoutesWritten = false;

        /// <summary>
        /// Running total of interface traffic at the last UpdateTrafficUsage call; the next call
        /// stores the difference against it.
        /// </summary>
        private long _previousTrafficUsage = 0;

        /// <summary>
        /// Interfaces
        /// </summary>
        private readonly List<INetworkInterfaceWrapper> _interfaces = new List<INetworkInterfaceWrapper>();

        private IDBSettingsConfig _dbSettingsConfig;

        /// <summary>
        /// Resolved on first use and cached; only UpdateConfig reads it.
        /// </summary>
        private IDBSettingsConfig DbSettingsConfig =>
            _dbSettingsConfig ?? (_dbSettingsConfig = DependencyManager.Resolve<IDBSettingsConfig>());

        private readonly PersonalAreaSession _personalAreaSession;

        /// <summary>
        /// Supplies AllowOfflineWork to UpdateState and is passed into every KioskApiClient that
        /// gets built.
        /// </summary>
        private readonly IRemoteController _remoteController;

        /// <summary>
        /// Initialized
        /// </summary>
        private readonly ManualResetEvent _initializedEvent = new ManualResetEvent(false);

        /// <summary>
        /// Initializing
        /// </summary>
        private readonly ManualResetEvent _initializingEvent = new ManualResetEvent(false);

        /// <summary>
        /// Uninitializing
        /// </summary>
        private readonly ManualResetEvent _uninitializingEvent = new ManualResetEvent(false);

        /// <summary>
        /// Connection check
        /// </summary>
        private readonly ManualResetEvent _connectionCheckAllowEvent = new ManualResetEvent(true);

        /// <summary>
        /// Object for initialize locking
        /// </summary>
        private readonly object _initializeLocker = new object();

        /// <summary>
        /// Connection checking locker
        /// </summary>
        private readonly object _connectionLocker = new object();

        /// <summary>
        /// Modem search locker
        /// </summary>
        private readonly object _modemSearchLocker = new object();

        /// <summary>
        /// Connection counter locker
        /// </summary>
        private readonly object _connectionCounterLocker = new object();

        /// <summary>
        /// KioskApiClient
        /// </summary>
        private KioskApiClient _kioskApiClient;

        /// <summary>
        /// Intervals are read from NetworkSettings, in seconds, when the instance is built. The
        /// constructor turns AutoReset off, so the handlers restart these timers themselves after
        /// each run.
        /// </summary>
        private Timer _connectionCheckTimer = new Timer(TimeSpan.FromSeconds(NetworkSettings.ConnectionCheckFrequency).TotalMilliseconds);
        private Timer _priorityCheckTimer = new Timer(TimeSpan.FromSeconds(NetworkSettings.PriorityCheckFrequency).TotalMilliseconds);
        /// <summary>
        /// Starts disabled with the default interval. InitializeInternal sets a first interval
        /// aligned to the hour, and the handler then switches it to one hour.
        /// </summary>
        private Timer _trafficCounterTimer = new Timer() { Enabled = false };

        /// <summary>
        /// Cached terminal certificate. Certificate fills it lazily, and TerminalCertificateChanged
        /// replaces it.
        /// </summary>
        private X509Certificate2 _certificate;

        /// <summary>
        /// These two are resolved when the field is initialized and passed into every
        /// KioskApiClient.
        /// </summary>
        private readonly IDBServerAddressManager _dbServerAddressManager = DependencyManager.Resolve<IDBServerAddressManager>();

        private readonly IDBKioskData _dbKioskData = DependencyManager.Resolve<IDBKioskData>();

        /// <summary>
        /// Cache for IsUACEnabled, so the registry is read at most once per instance.
        /// </summary>
        private bool? _isUacEnabled;

        private IDBTrafficManager _idbTrafficManager;

        /// <summary>
        /// Guards creation and replacement of _kioskApiClient, together with the certificate swap.
        /// </summary>
        private volatile object _kioskApiClientLocker = new object();
        /// <summary>
        /// Backing field for ConnectionLostTime; null while the server is reachable.
        /// </summary>
        private DateTime? _connectionLostTime;
        #endregion
        #endregion

        #region .ctor

        /// <summary>
        /// Only wires the timer, RAS watcher and certificate handlers here. No network work happens
        /// until Initialize and Start are called.
        /// </summary>
        public ConnectionManager(PersonalAreaSession personalAreaSession, IRemoteController remoteController)
        {
            _personalAreaSession = personalAreaSession;
            _remoteController = remoteController;

            // With AutoReset off each timer fires once, and its handler restarts it in a finally
            // block, so a slow check never overlaps the next tick.
            _connectionCheckTimer.AutoReset = false;
            _connectionCheckTimer.Elapsed += ConnectionTimerFire;
            _priorityCheckTimer.AutoReset = false;
            _priorityCheckTimer.Elapsed += PriorityTimerFire;
            _trafficCounterTimer.AutoReset = false;
            _trafficCounterTimer.Elapsed += TrafficCounterTimerFire;

            // Reports RAS dial-up connection changes. The disconnect handler leads to a new
            // connection check.
            var connectionWatcher = new RasConnectionWatcher { EnableRaisingEvents = true };
            connectionWatcher.Connected += ConnectionWatcherOnConnected;
            connectionWatcher.Disconnected += ConnectionWatcherDisconnected;

            // Unsubscribed again in Uninitialize.
            Garvifen.Terminal.Modules.Certificates.TerminalCertificateChanged += TerminalCertificateChanged;
        }

        /// <summary>
        /// Swaps in the new certificate and drops the cached client under the same lock, so the
        /// next KioskApiClient access builds a client that uses the new certificate.
        /// </summary>
        private void TerminalCertificateChanged(object sender, TerminalCertificateChangedEventArgs e)
        {
            lock (_kioskApiClientLocker)
            {
                _certificate = e.NewCertificate;
                _kioskApiClient = null;
            }
        }

        /// <summary>
        /// Only logs the device name and link speed. A failure to read link statistics is logged
        /// and otherwise ignored.
        /// </summary>
        private void ConnectionWatcherOnConnected(object sender, RasConnectionEventArgs e)
        {
            try
            {
                var statistics = e.Connection.GetLinkStatistics();
                Logger.InfoFormat("Соединение установлено через модем {0}, скорость соединения: {1}",
                    e.Connection.Device.Name,
                    statistics.LinkSpeed);
            }
            catch (Exception exception)
            {
                Logger.Info("Не удалось получить статистику соединения", exception);
            }
        }

        /// <summary>
        /// Handled on a background thread. It first schedules a connection check through
        /// OnModemDisconnected, then notifies every known ModemInterface whose device matches the
        /// dropped connection.
        /// </summary>
        private void ConnectionWatcherDisconnected(object sender, RasConnectionEventArgs e)
        {
            Run.OnBackgroundThread(() =>
            {
                try
                {
                    OnModemDisconnected();
                    var modems =
                        Interfaces.Select(o => o.Interface).OfType<ModemInterface>()
                            .Where(o => ModemInterface.IsDeviceEqual(e.Connection.Device, o.Device));

                    foreach (var modem in modems)
                    {
                        modem.OnDisconnected();
                        Logger.InfoFormat("Соединение через модем {0} разорвано", e.Connection.Device.Name);
                    }
                }
                catch (Exception exception)
                {
                    Logger.Info("Не удалось получить статистику соединения", exception);
                }
            }, 2);
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Время, в течение которого связь с сервером отсутствует. Null, если связь есть.
        /// </summary>
        public DateTime? ConnectionLostTime
        {
            get { return _connectionLostTime; }
            set
            {
                // PropertyChanged fires only on a real change. UpdateState assigns a value only
                // when none is set, so the first loss time is kept.
                if (_connectionLostTime != value)
                {
                    _connectionLostTime = value;
                    NotifyPropertyChanged("ConnectionLostTime");
                }
            }
        }
        

        /// <summary>
        /// Set only at the end of a successful InitializeInternal; StartInternal blocks on it.
        /// </summary>
        public WaitHandle InitializationHandle => _initializedEvent;

        public InitializePriority InitPriority => InitializePriority.Critical;

        /// <summary>
        /// Признак использования резервного соединения.
        /// </summary>
        public bool IsSecondaryInterfaceUsed => _interfaces.FindIndex(o => o.IsConnected && o.Interface.Status == NetworkStatus.Connected) > 0;

        /// <summary>
        /// Decides whether trying a higher-ranked interface is worthwhile. It returns true with no
        /// current interface and false when the current one is already first. Otherwise it returns
        /// false only when every interface ranked above the current one is a LAN adapter that is
        /// not Connected. Example: [LAN down, Modem A current] gives false, while [LAN down, Modem
        /// B, Modem A current] gives true because Modem B can still be tried.
        /// </summary>
        private bool CanSwitchToPriorityInterface
        {
            get
            {
                var list = Interfaces.ToList();

                var current = CurrentInterfaceWrapper;

                if (current == null)
                {
                    return true;
                }

                int index = list.IndexOf(current);

                if (index == 0)
                {
                    return false;
                }

                return !list.Take(index).All(o => o.Interface.Type == InterfaceType.LAN && o.Interface.Status != NetworkStatus.Connected);
            }
        }
        
        /// <summary>
        /// Признак проверенного соединения
        /// </summary>
        public bool IsConnected
        {
            get { return _isConnected; }
            // Raises PropertyChanged on every assignment, even when the value is unchanged.
            // UpdateState writes it after every check.
            set {_isConnected = value; NotifyPropertyChanged("IsConnected");} 
        }

        /// <summary>
        /// Connection state
        /// </summary>
        public bool IsNetworkConnected => _isConnected;

        /// <summary>
        /// AddressCount
        /// </summary>
        public int AddressCount => KioskApiClient.AddressCount;

        /// <summary>
        /// Interfaces
        /// </summary>
        public IEnumerable<INetworkInterfaceWrapper> Interfaces => _interfaces;

        /// <summary>
        /// Modems
        /// </summary>
        public IEnumerable<IModemInterface> Modems
        {
            // Narrows the wrapped interfaces to those that implement IModemInterface.
            get { return _interfaces.Select(x=> x.Interface).OfType<IModemInterface>(); }
        }

        /// <summary>
        /// Get terminal certificate
        /// </summary>
        public X509Certificate2 Certificate
        {
            get
            {
                // Loaded on first access. TerminalCertificateChanged can replace it later.
                return _certificate ?? (_certificate = Garvifen.Terminal.Modules.Certificates.GetTerminalCertificate());
            }
        }

        /// <summary>
        /// TrafficManager instance
        /// </summary>
        protected IDBTrafficManager IdbTrafficManager
        {
            get { return _idbTrafficManager ?? (_idbTrafficManager = DependencyManager.Resolve<IDBTrafficManager>()); }
        }

        #endregion

        #region Private properties

        /// <summary>
        /// Sums TrafficUsage over every wrapped interface, not only the active one.
        /// UpdateTrafficUsage turns this total into hourly increments.
        /// </summary>
        public long CurrentInterfaceTrafficUsage => Interfaces.Sum(o => o.TrafficUsage);

        /// <summary>
        /// SettingsManager instance
        /// </summary>
        public static SettingsManager SettingsManager => _settingsManager ?? (_settingsManager = DependencyManager.Resolve<SettingsManager>());

        /// <summary>
        /// Network settings
        /// </summary>
        public static NetworkSettings NetworkSettings => SettingsManager.Settings.NetworkSettings;

        /// <summary>
        /// Provides the information service for ConnectionManager (call it to get information about account)
        /// </summary>
        public IPersonalAreaService PersonalAreaService => KioskApiClient;

        /// <summary>
        /// Provides the service client
        /// </summary>
        public KioskApiClient KioskApiClient
        {
            // Double-checked lazy creation. The unlocked read returns an existing client quickly,
            // and the repeated check inside the lock keeps two threads from both building one. The
            // client is bound to the terminal ID read from the certificate.
            get
            {
                if (_kioskApiClient != null) return _kioskApiClient;
                lock (_kioskApiClientLocker)
                {
                    if (_kioskApiClient == null)
                    {
                        _kioskApiClient = new KioskApiClient(NetworkSettings.KioskApiURL, Garvifen.Terminal.Modules.Certificates.GetTerminalID(Certificate), Certificate, NetworkSettings.SendTimeout,
                            _personalAreaSession, _remoteController, _dbServerAddressManager, _dbKioskData);
                    }
                }
                return _kioskApiClient;
            }
        }

        /// <summary>
        /// Each of these returns the same KioskApiClient. A certificate change or a
        /// GetTerminalService call with a kiosk ID therefore affects all of them together.
        /// </summary>
        public IUpdatesService UpdatesService => KioskApiClient;
        public IPaymentsService PaymentsService => KioskApiClient;
        public IEventsService EventsService => KioskApiClient;
        public IBNCController BncController => KioskApiClient;
        public IMessagePollerService MessagePollerService => KioskApiClient;
        public IPollerServices PollerServices => KioskApiClient;
        public IToDoService ToDoService => KioskApiClient;
        public IServiceCardService ServiceCardService => KioskApiClient;
        public IPhoneNumberVerificationService PhoneNumberVerificationService => KioskApiClient;
        public ITerminalService TerminalService => KioskApiClient;
        public IDownloadImageService ImageService => KioskApiClient;


        public IRefundPaymentService RefundPaymentService => KioskApiClient;
        public IClientFullNameService ClientFullNameService => KioskApiClient;
        public IPosValidateService PosValidateService => KioskApiClient;

        /// <summary>
        /// Without kioskId it returns the shared client. With a kioskId it replaces the shared
        /// client with one bound to that ID, and every other service property then returns that new
        /// client too.
        /// </summary>
        public ITerminalService GetTerminalService(string name, string password, int? kioskId = null)
        {
            if (!kioskId.HasValue)
                return KioskApiClient;

            lock (_kioskApiClientLocker)
            {
                _kioskApiClient = new KioskApiClient(NetworkSettings.KioskApiURL, kioskId.Value, Certificate, NetworkSettings.SendTimeout,
                    _personalAreaSession, _remoteController, _dbServerAddressManager, _dbKioskData);
            }

            return KioskApiClient;
        }

        /// <summary>
        /// Current traffic period
        /// </summary>
        private static DateTime CurrentTrafficPeriod
        {
            // Start of the current UTC hour, used as the key for stored traffic. For example,
            // 14:37:12 UTC maps to 14:00:00.
            get
            {
                var now = DateTime.UtcNow;
                return new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0);
            }
        }
        #endregion

        /// <summary>
        /// Does work only while a secondary interface is active; UpdateState starts and stops this
        /// timer. When a higher-ranked interface might work, it waits five minutes and then forces
        /// a full reconnect that starts from the top of the list.
        /// </summary>
        private void PriorityTimerFire(object sender, ElapsedEventArgs e)
        {
            Run.OnBackgroundThread(() =>
            {
                _priorityCheckTimer.Stop();
                try
                {
                    if (IsSecondaryInterfaceUsed)
                    {
                        Logger.DebugFormat("Попытка перейти на основное соединение. Активный интерфейс: {0}", CurrentInterface);

                        if (CanSwitchToPriorityInterface)
                        {
                            // Пауза будет полезна в том случае, когда только что отключили резервный интерфейс
                            // нормальному оборудованию нужно время, чтобы понять, что интерфейс недоступен и
                            // перестать его использовать.
                            var i = 0;
                            // The five-minute wait is done as 300000 / 200 = 1500 sleeps of 200 ms
                            // each.
                            var breakInMillisecs = TimeSpan.FromMilliseconds(200);
                            var pauseMax = TimeSpan.FromMinutes(5).TotalMilliseconds / breakInMillisecs.TotalMilliseconds;
                            while (i < pauseMax)
                            {
                                Thread.Sleep(breakInMillisecs);
                                i++;
                            }
                            // Forced mode skips the ping and walks the interface list from the
                            // first entry.
                            CheckAndConnect(true);
                        }
                        else
                        {
                            Logger.DebugFormat("Основное соединение не доступно");
                        }
                    }
                }
                catch (Exception exception)
                {
                    Logger.Warn(exception.Message, exception);
                }
                finally
                {
                    // The null-conditional operator is needed because Uninitialize sets the timer
                    // fields to null.
                    _priorityCheckTimer?.Start();
                }
            }, 2);
        }

        /// <summary>
        /// Periodic health check. Stopping the timer before CheckAndConnect and starting it in
        /// finally keeps ticks from piling up.
        /// </summary>
        private void ConnectionTimerFire(object sender, ElapsedEventArgs e)
        {
            Run.OnBackgroundThread(() =>
            {
                _connectionCheckTimer.Stop();
                try
                {
                    CheckAndConnect();
                }
                catch (Exception exception)
                {
                    Logger.Warn(exception.Message, exception);
                }
                finally
                {
                    _connectionCheckTimer?.Start();
                }
            }, 2);
        }

        /// <summary>
        /// After the first, hour-aligned tick the interval is fixed at one hour, so traffic is
        /// sampled close to minute 59 of each hour.
        /// </summary>
        private void TrafficCounterTimerFire(object sender, ElapsedEventArgs e)
        {
            Run.OnBackgroundThread(() =>
            {
                _trafficCounterTimer.Stop();
                _trafficCounterTimer.Interval = TimeSpan.FromHours(1).TotalMilliseconds;
                UpdateTrafficUsage();
                _trafficCounterTimer?.Start();
            }, 2);
        }

        /// <summary>
        /// Stores the traffic since the last sample against the current hour. If the total went
        /// down, the whole current value is taken as the increment. Examples: previous 500 and
        /// current 800 give 300; previous 900 and current 200 give 200.
        /// </summary>
        private void UpdateTrafficUsage()
        {
            try
            {
                var currentUsage = CurrentInterfaceTrafficUsage;
                var increment = _previousTrafficUsage > currentUsage ? currentUsage : currentUsage - _previousTrafficUsage;
                _previousTrafficUsage = currentUsage;
                IdbTrafficManager.UpdateTrafficByPeriod(CurrentTrafficPeriod, increment);
            }
            catch (Exception exception)
            {
                Logger.Warn(exception.Message, exception);
            }
        }
        #region Events

        public event EventHandler ConnectionEstablished;
        public event EventHandler ConnectionBroken;
        public event EventHandler DisableReceivePayments;
        public event EventHandler EnableReceivePayments;
        public event EventHandler<NetworkInterfaceEventArgs> ActiveInterfaceChanged;

        #endregion

        #region Protected methods

        /// <summary>
        /// Copies the handler to a local before the null check, so an unsubscribe on another thread
        /// cannot null it mid-call. With a null wrapper the arguments carry no interface.
        /// </summary>
        protected virtual void OnActiveInterfaceChanged(INetworkInterfaceWrapper newDevice)
        {
            var eh = ActiveInterfaceChanged;
            if (eh != null)
            {
                var args = new NetworkInterfaceEventArgs();
                if (newDevice != null)
                {
                    args.Interface = newDevice.Interface;
                }

                eh(this, args);
            }
        }

        protected virtual void OnConnectionEstablished()
        {
            if (ConnectionEstablished != null)
                ConnectionEstablished(this, EventArgs.Empty);
        }

        public virtual void OnConnectionBroken()
        {
            if (ConnectionBroken != null)
                ConnectionBroken(this, EventArgs.Empty);
        }

        protected virtual void OnDisableReceivePayments()
        {
            if (DisableReceivePayments != null)
                DisableReceivePayments(this, EventArgs.Empty);
        }

        protected virtual void OnEnableReceivePayments()
        {
            if (EnableReceivePayments != null)
                EnableReceivePayments(this, EventArgs.Empty);
        }

        #endregion

        #region Modules support

        /// <summary>
        /// Признак инициализации
        /// </summary>
        public bool IsInitialized
        {
            // WaitOne(0) reads the event state without blocking.
            get { return _initializedEvent.WaitOne(0); }
        }

        /// <summary>
        /// Признак процесса инициализации
        /// </summary>
        public bool IsInitializing
        {
            get { return _initializingEvent.WaitOne(0); }
        }

        /// <summary>
        /// Определяет есть ли процесс подключения в данный момент
        /// </summary>
        public bool IsConnectionInProgress
        {
            // The allow event is reset while CheckAndConnect holds the connection lock and set
            // again when it ends, so a non-signaled event means a check is running.
            get { return _connectionCheckAllowEvent.WaitOne(0) == false; }
        }
        
        /// <summary>
        /// Признак деинициализации
        /// </summary>
        public bool IsUninitializing
        {
            get { return _uninitializingEvent.WaitOne(0); }
        }

        /// <summary>
        /// Инициализация
        /// </summary>
        public bool Initialize()
        {
            // A cheap unlocked check comes first, then a repeated check under the lock, so only
            // one caller runs InitializeInternal. It always returns true, even if that
            // initialization failed.
            if (IsInitialized || IsInitializing) return true;

            lock (_initializeLocker)
            {
                if (!IsInitialized && !IsInitializing)
                {
                    // Marks initialization as running before the work starts, so concurrent
                    // callers return at once. InitializeInternal resets it at the end whether it
                    // succeeded or not.
                    _initializingEvent.Set();
                    InitializeInternal();
                }
            }

            return true;
        }

        /// <summary>
        /// Internal Initialization. 
        /// Мы прочитаем сетевые интерфейсы, обновим их приоритеты и расставим по местам в соответствии с приоритетом.
        /// Также мы прочитаем маршруты и сохраним начальные значения для последующего их восстановления при выгрузке.
        /// </summary>
        private void InitializeInternal()
        {
            Logger.Info("Инициализация модуля...");
            // The module starts in the disconnected state: the loss time is set and
            // ConnectionBroken is raised before any interface is prepared.
            ConnectionLostTime = DateTime.Now;
            OnConnectionBroken(); // Вначале отправляем ивент что нет соединения, чтобы запустить процесс отображения ошибки. И удержать этот процесс, пока не запустится сами интерфейсы

            try
            {
                // With UAC active only a warning is logged here. ReadInitialRoutes, WriteRouteData
                // and RestoreInitialRoutes check the same flag and skip route changes.
                if (IsUACEnabled)
                {
                    Logger.Warn(
                        @"Пріоритизація інтерфейсів вимкнена, так як UAC активовано. Щоб його вимкнути, необхідно в панелі керування вибрати пункт 'Облікові записи користувачів' і в параметрах контролю облікових записів вибрати 'Не повідомляти'." +
                        @"Після цього потрібно перезавантажити комп'ютер.");
                }
                
                // Existing RAS connections are hung up first, then the default routes are read
                // while no modem connection is up.
                HungUpMobileConnections();
                ReadInitialRoutes();

                // Only Ethernet, Gigabit Ethernet and Wi-Fi adapters become LanInterface entries;
                // other adapter types are ignored.
                var lanInterfaces = (from network in NetworkInterface.GetAllNetworkInterfaces()
                                     where network.NetworkInterfaceType == NetworkInterfaceType.Ethernet ||
                                           network.NetworkInterfaceType == NetworkInterfaceType.GigabitEthernet ||
                                           network.NetworkInterfaceType == NetworkInterfaceType.Wireless80211
                                     select network).ToArray();

                foreach (var net in lanInterfaces)
                {
                    var intrfc = new LanInterface(net);
                    intrfc.SetDataProvider(this);
                    _interfaces.Add(new NetworkInterfaceWrapper(intrfc));
                    Logger.Info("Добавлен сетевой интерфейс " + intrfc.Name);
                }

                // Called synchronously here, unlike the asynchronous search after each connection
                // check, so modems are already in the list when priorities are assigned.
                SearchForModems();

                // Priorities must be assigned before Reorder, which sorts the list using the
                // wrappers' own comparison.
                UpdatePriorities();

                Reorder();

                // Sets the baseline so that the first sample below reports what is already stored
                // for this hour. Example: total 1000 and stored 300 give a baseline of 700 and an
                // increment of 300. If the stored value exceeds the total, the baseline is 0 and
                // the whole total becomes the increment.
                _previousTrafficUsage = Math.Max(CurrentInterfaceTrafficUsage - IdbTrafficManager.GetTrafficByPeriod(CurrentTrafficPeriod), 0);
                UpdateTrafficUsage();

                var now = DateTime.Now.TimeOfDay;
                // The first traffic tick is aimed at minute 59 of the current local hour. At 10:20
                // it is 39 minutes away; at minute 59 itself a full hour is used instead of zero.
                var interval = TimeSpan.FromMinutes(59 - now.Minutes).TotalMilliseconds;

                if (now.Minutes >= 59)
                    interval = TimeSpan.FromHours(1).TotalMilliseconds;

                _trafficCounterTimer.Interval = interval;


                // Signaled only after every step succeeded. On an exception it stays reset, so
                // IsInitialized stays false and a later Initialize call runs this sequence again.
                _initializedEvent.Set();
                Logger.Info("Инициализация модуля выполнена");
            }
            catch (Exception exception)
            {
                Logger.Error(exception.Message, exception);
            }
            // Reset in both outcomes, so IsInitializing never stays stuck.
            _initializingEvent.Reset();
        }

        /// <summary>
        /// Used after every connection check, so new modems are picked up without delaying that
        /// check.
        /// </summary>
        private void SearchForModemsAsync()
        {
            Run.OnBackgroundThread(SearchForModems, 2);
        }

        private void SearchForModems()
        {
            // Non-blocking TryEnter: if another search is already running, this call returns
            // instead of waiting.
            if (!Monitor.TryEnter(_modemSearchLocker))
                return;

            try
            {
                ReadOnlyCollection<RasDevice> devices = null;

                var cnt = 0;

                // Retries up to 20 times, one second apart, when RAS throws. It also retries when
                // no modem device exists and there is neither an active LAN nor a known modem. In
                // every other case the first successful enumeration ends the loop.
                do
                {
                    try
                    {
                        devices = RasDevice.GetDevices();
                        if (devices.All(o => o.DeviceType != RasDeviceType.Modem) && !HasActiveEthernet && !HasModems)
                            throw new RasException("No devices found");
                        break;
                    }
                    catch (RasException)
                    {
                        cnt++;
                        Thread.Sleep(TimeSpan.FromSeconds(1));
                    }
                }
                while (cnt < 20);

                // After 20 failures, devices is either null or a list without modem devices, so
                // nothing is added.
                if (devices != null)
                {
                    // Adds only modem devices that are not already wrapped; ContainsDevice matches
                    // them by type and name.
                    var newDevices = devices.Where(o => o.DeviceType == RasDeviceType.Modem && !ContainsDevice(o)).ToArray();

                    // Modems are initialized in parallel, and adding to the shared list is done
                    // under a lock on the list itself.
                    newDevices.ParallelForEach(device =>
                    {
                        var modem = new ModemInterface(device);
                        modem.SetDataProvider(this);
                        modem.Initialize();
                        lock (_interfaces)
                        {
                            _interfaces.Add(new NetworkInterfaceWrapper(modem));
                        }
                        Logger.Info("Добавлен модем " + modem.FullName);
                    });
                    // New modems get priorities after any configured or existing ones, and then
                    // the list is sorted again.
                    if (newDevices.Any())
                    {
                        UpdatePriorities();
                        Reorder();
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Debug(exception.Message, exception);
            }
            finally
            {
                Monitor.Exit(_modemSearchLocker);
            }
        }

        /// <summary>
        /// A device counts as known when an existing modem has the same device type and name.
        /// </summary>
        private bool ContainsDevice(RasDevice device)
        {
            return
                Interfaces.Where(o => o.Interface.Type == InterfaceType.Modem).Select(o => o.Interface).
                OfType<ModemInterface>().Any(o => o.Device.DeviceType == device.DeviceType && o.Device.Name == device.Name);
        }

        /// <summary>
        /// Запуск
        /// </summary>
        public void Start()
        {
            // Ignored while a check is running. Otherwise the verified flag is cleared, which
            // raises PropertyChanged, before the background start.
            if (IsConnectionInProgress) return;
            IsConnected = false;
            StartInternal();
        }

        /// <summary>
        /// Старт
        /// </summary>
        private void StartInternal()
        {
            Run.OnBackgroundThread(() =>
            {
                // Blocks this background thread until initialization succeeds, so Start may be
                // called before or during Initialize.
                _initializedEvent.WaitOne();

                try
                {
                    Logger.DebugFormat("Запуск сетевых подключений");

                    _trafficCounterTimer.Start();
                    _connectionCheckTimer.Start();

                    // The first check is forced, so it skips the ping and connects interfaces in
                    // list order.
                    CheckAndConnect(true);
                }
                catch (Exception exception)
                {
                    Logger.Error(exception.Message, exception);
                }
            }, 2);
        }

        /// <summary>
        /// Uninitialize
        /// </summary>
        public void Uninitialize()
        {
            Logger.Info("Деинициализация модуля...");

            // Setting this first makes new CheckAndConnect calls return early, including the check
            // that is repeated inside the connection lock.
            _uninitializingEvent.Set();
            // Waits at most five minutes for a running check to release the allow event; after
            // that, teardown goes ahead regardless.
            _connectionCheckAllowEvent.WaitOne(TimeSpan.FromMinutes(5));

            try
            {
                // Returning here still runs the finally block, which resets both events.
                if (!IsInitialized) return;

                // stop timers
                _connectionCheckTimer.Stop();
                _priorityCheckTimer.Stop();
                _trafficCounterTimer.Stop();

                // Deinitialize all timers
                _connectionCheckTimer.Elapsed -= ConnectionTimerFire;
                _priorityCheckTimer.Elapsed -= PriorityTimerFire;
                _trafficCounterTimer.Elapsed -= TrafficCounterTimerFire;

                Garvifen.Terminal.Modules.Certificates.TerminalCertificateChanged -= TerminalCertificateChanged;

                // Setting the timers to null is why the timer handlers restart them through the
                // null-conditional operator.
                _connectionCheckTimer = null;
                _priorityCheckTimer = null;
                _trafficCounterTimer = null;

                // Takes one last traffic sample before the interfaces are torn down.
                UpdateTrafficUsage();

                foreach (var netInterface in Interfaces)
                {
                    netInterface.Interface.Uninitialize();
                }

                // Has an effect only if routes were written during this run. The route commands
                // are waited on for only 100 ms each before this one-second pause.
                RestoreInitialRoutes();
                Thread.Sleep(TimeSpan.FromSeconds(1));
            }
            catch (Exception exception)
            {
                Logger.Error(exception.Message, exception);
            }
            finally
            {
                _initializedEvent.Reset();
                Logger.Info("Деинициализация модуля выполнена");

                _uninitializingEvent.Reset();
            }
        }

        /// <summary>
        /// Обновление приоритетов в соответствии с настройками
        /// </summary>
        private void UpdatePriorities()
        {
            // Configured priorities are matched to interfaces by name; interfaces without a match
            // keep their current value.
            var settings = NetworkSettings.InterfaceSettings;
            var list = Interfaces.ToArray();

            foreach (var networkInterfaceWrapper in list)
            {
                var setting = settings.FirstOrDefault(o => o.Name == networkInterfaceWrapper.Interface.Name);
                if (setting != null)
                {
                    networkInterfaceWrapper.Priority = setting.Priority;
                }
            }

            // New numbers start after the highest priority already present, so the existing order
            // is kept. With no interfaces at all, numbering would start at 1.
            int priority = Interfaces.Any() ? Interfaces.Max(o => o.Priority) : 0;

            INetworkInterfaceWrapper[] updated;

            // Interfaces still at priority 0 are ranked by status, highest enum value first. Ties
            // are then ranked by type, in descending enum order when UseModem is set and ascending
            // otherwise, which flips whether LAN or modem entries come first.
            if (NetworkSettings.UseModem)
            {
                updated =
                    list.Where(o => o.Priority == 0)
                        .OrderByDescending(o => o.Interface.Status)
                        .ThenByDescending(o => o.Interface.Type)
                        .ToArray();
            }
            else
            {
                updated =
                    list.Where(o => o.Priority == 0)
                        .OrderByDescending(o => o.Interface.Status)
                        .ThenBy(o => o.Interface.Type)
                        .ToArray();
            }

            // Example: existing priorities 1 and 2 plus two unranked interfaces give those two the
            // numbers 3 and 4, in the order just computed.
            foreach (var networkInterfaceWrapper in updated)
            {
                networkInterfaceWrapper.Priority = ++priority;
            }

            // Settings are written back only when a new number was handed out.
            if (updated.Length != 0)
            {
                SettingsManager.Settings.NetworkSettings.InterfaceSettings = CurrentSettings;
                SettingsManager.Save();
            }
        }

        #endregion

        /// <summary>
        /// HasModems and HasActiveEthernet let SearchForModems decide whether an empty modem list
        /// is worth retrying.
        /// </summary>
        public bool HasModems
        {
            get { return Interfaces.Any(o => o.Interface.Type == InterfaceType.Modem); }
        }

        public bool HasActiveEthernet
        {
            get { return Interfaces.Any(o => o.Interface.Type == InterfaceType.LAN && o.Interface.Status == NetworkStatus.Connected); }
        }

        /// <summary>
        /// Snapshot of names and priorities in list order; UpdatePriorities saves it to the
        /// settings.
        /// </summary>
        public NetworkInterfaceSetting[] CurrentSettings
        {
            get { return _interfaces.Select(o => new NetworkInterfaceSetting { Name = o.Interface.Name, Priority = o.Priority }).ToArray(); }
        }

        /// <summary>
        /// List.Sort uses the wrapper's own comparison. IsSecondaryInterfaceUsed and the reconnect
        /// loop depend on the resulting order.
        /// </summary>
        public void Reorder()
        {
            _interfaces.Sort();
        }

        /// <summary>
        /// Initial routes
        /// </summary>
        public WindowsRoute[] InitialRoutes { get; private set; }

        private void ReadInitialRoutes()
        {
            // Under UAC this returns before anything is read, leaving InitialRoutes unset.
            if (IsUACEnabled)
                return;
            try
            {
                Logger.Debug("Чтение начальных маршрутов");

                // Polly retries while the delegate returns false: up to two retries after 5 s and
                // 10 s, three attempts in all. An attempt succeeds when at least one route was
                // parsed and the first one has an interface.
                var policy =
                    Policy
                        .HandleResult<bool>(empty => !empty)
                        .WaitAndRetry(new[]
                                {
                                    TimeSpan.FromSeconds(5),
                                    TimeSpan.FromSeconds(10),
                                }, (empty, timespan) =>
                                {
                                    if (!empty.Result)
                                        Logger.InfoFormat("Route.Interface: пусто. Следующая попытка через {0} секунд.", timespan.TotalSeconds);
                                }
                            );

                policy.Execute(() =>
                {
                    var data = GetProcessOutput("route", "print 0.0.0.0");
                    InitialRoutes = ParseRoutes(data);
                    if (InitialRoutes.Any() && !string.IsNullOrEmpty(InitialRoutes.FirstOrDefault()?.Interface))
                    {
                        return true;
                    }
                    return false;
                });

                // Any parsed routes, even from an attempt that did not succeed, replace the
                // routes.json copy. With none, the last saved copy or an empty array is used.
                if (InitialRoutes.Any())
                {
                    SavedRoutes = InitialRoutes;
                }
                else
                {
                    // Берем из сохраненных маршрутов.
                    InitialRoutes = SavedRoutes ?? new WindowsRoute[0];
                }
                Logger.DebugFormat("Начальные маршруты успешно загружены ({0} записей)", InitialRoutes.Length);
                foreach (var r in InitialRoutes)
                {
                    Logger.Debug(r);
                }
            }
            catch (Exception exception)
            {
                Logger.Error(exception.Message, exception);
            }
        }

        private void RestoreInitialRoutes()
        {
            // Three guards apply: routes were written in this run, UAC is off, and there is
            // something to restore.
            if (!_isRoutesWritten)
                return;

            if (IsUACEnabled)
                return;

            if (!InitialRoutes.Any())
                return;

            try
            {
                Logger.Debug("Восстановление начальных маршрутов");

                // очистим все маршруты и запишем начальные маршруты
                RunProcessElevated("route", "delete 0.0.0.0");

                foreach (var route in InitialRoutes)
                {
                    var arguments = new StringBuilder();

                    if (route.IsPersistent)
                    {
                        arguments.Append("-p ");
                    }

                    arguments.AppendFormat("add {0} ", route.Destination);
                    arguments.AppendFormat("mask {0} {1} ", route.Mask, route.IsOnLinkGateway ? route.Interface : route.Gateway);

                    if (!route.IsAutoMetric)
                    {
                        arguments.AppendFormat("metric {0}", route.Metric);
                    }

                    Logger.Debug("Записан маршрут " + arguments);

                    RunProcessElevated("route", arguments.ToString());
                }
                Logger.Debug("Начальные маршруты восстановлены");
            }
            catch (Exception exception)
            {
                Logger.Error(exception.Message, exception);
            }
        }

        /// <summary>
        /// Extracts routes from route print text with two patterns. The first matches rows of
        /// destination, mask, gateway (an address or a word such as On-link), interface address and
        /// a metric of up to four digits. The second matches rows after a carriage return with
        /// three addresses followed by a number or words. Each match goes through
        /// WindowsRoute.Parse, nulls are dropped, and Union removes duplicates by WindowsRoute
        /// equality.
        /// </summary>
        private WindowsRoute[] ParseRoutes(string data)
        {
            var matched = Regex.Matches(data,
                                        @"(\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3})\s+(\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3})\s+((\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3})|\S+)\s+(\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3})\s+(\d{1,4})")
                          .OfType<Match>()
                          .Select(WindowsRoute.Parse);


            var persistent = Regex.Matches(data, @"\r\s+(\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3})\s+(\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3})\s+(\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3})\s+(\d+|[A-zА-я ]+)\s+")
                         .OfType<Match>()
                         .Select(WindowsRoute.Parse);

            return matched
                .Union(persistent)
                .Where(o => o != null)
                .ToArray();
        }

        private void WriteRouteData(INetworkInterfaceWrapper interfaceWrapper)
        {
            // Routes go through the given interface's gateway; under UAC nothing happens.
            if (IsUACEnabled)
                return;

            // Set before any early return below, so RestoreInitialRoutes will later run even if no
            // route was added.
            _isRoutesWritten = true;

            var gateway = interfaceWrapper.Interface.GatewayIP;

            Logger.Debug("Очистка существующих маршрутов");
            RunProcessElevated("route", "delete 0.0.0.0");

            Logger.DebugFormat("Запись маршрута по умолчанию. Gateway = {0}", gateway);

            var addresses = interfaceWrapper.Interface.DnsAdresses;
            if (addresses == null)
                return;
            IPAddress gatewayAddress;
            if (!IPAddress.TryParse(gateway, out gatewayAddress))
                return;
            var dnsAdresses = addresses.ToList();
            Logger.DebugFormat("DnsAdresses = {0}", string.Join(", ", dnsAdresses?.ToArray()));

            Logger.DebugFormat("route  add 203.0.113.10 mask 255.255.255.255 {0} metric 1", gateway);
            RunProcessElevated("route", " add 203.0.113.10 mask 255.255.255.255 " + gateway + " metric 1");

            Logger.DebugFormat("route  add 10.172.100.21 mask 255.255.255.255 {0} metric 1", gateway);
            RunProcessElevated("route", " add 10.172.100.21 mask 255.255.255.255 " + gateway + " metric 1");

            Logger.DebugFormat("route  add 10.172.3.246 mask 255.255.255.255 {0} metric 1", gateway);
            RunProcessElevated("route", " add 10.172.3.246 mask 255.255.255.255 " + gateway + " metric 1");

            Logger.DebugFormat("route add 203.0.113.11 mask 255.255.255.255 {0} metric 1", gateway);
            RunProcessElevated("route", " add 203.0.113.11 mask 255.255.255.255 " + gateway + " metric 1");

            Logger.DebugFormat("route add 203.0.113.12 mask 255.255.255.255 {0} metric 1", gateway);
            RunProcessElevated("route", " add 203.0.113.12 mask 255.255.255.255 " + gateway + " metric 1");

            // Every DNS entry that parses as an IP address also gets a host route through the
            // gateway; other entries are skipped.
            dnsAdresses.ForEach(r =>
            {
                IPAddress dnsAddress;
                if (IPAddress.TryParse(r, out dnsAddress))
                    RunProcessElevated("route", "add " + r + " mask 255.255.255.255 " + gateway);
            });
        }

        #region History Routes

        /// <summary>
        /// The file name is appended directly to SettingsManager.SettingsPath.
        /// </summary>
        private const string SavedRouteFileName = "routes.json";

        private string SavedRoutesPath
        {
            get { return SettingsManager.SettingsPath + SavedRouteFileName; }
        }

        /// <summary>
        /// JSON copy of the last routes read, used when route print yields nothing. The getter
        /// returns null when the file is missing or unreadable; the setter overwrites the file and
        /// logs any error.
        /// </summary>
        private WindowsRoute[] SavedRoutes
        {
            get
            {
                try
                {
                    if (!File.Exists(SavedRoutesPath))
                        return null;

                    using (var reader = new StreamReader(SavedRoutesPath))
                    {
                        var record = reader.ReadToEnd();
                        var routes = JsonConvert.DeserializeObject<WindowsRoute[]>(record);

                        return routes;
                    }
                }
                catch (Exception exception)
                {
                    Logger.Error(exception.Message, exception);
                    return null;
                }
            }

            set
            {
                try
                {
                    using (var writer = new StreamWriter(SavedRoutesPath))
                    {
                        var record = JsonConvert.SerializeObject(value);

                        writer.Write(record);
                    }
                }
                catch (Exception exception)
                {
                    Logger.Error(exception.Message, exception);
                }
            }
        }

        #endregion

        /// <summary>
        /// A wrapper marked connected wins. Otherwise the one with the lowest priority number is
        /// used, or null when the list is empty.
        /// </summary>
        public INetworkInterfaceWrapper CurrentInterfaceWrapper
        {
            get
            {
                var current = Interfaces.FirstOrDefault(o => o.IsConnected);
                if (current == null)
                {
                    current = Interfaces.OrderBy(o => o.Priority).FirstOrDefault();
                }

                return current;
            }
        }

        public INetworkInterface CurrentInterface
        {
            get { return CurrentInterfaceWrapper?.Interface; }
        }

        /// <summary>
        /// Computed once and cached. Before Windows Vista (major version below 6), or when the
        /// policy key is missing, it is false. EnableLUA = 0 gives false; otherwise it is true only
        /// if PromptOnSecureDesktop or ConsentPromptBehaviorAdmin is above zero. So EnableLUA 1
        /// with both of those at 0 counts as disabled.
        /// </summary>
        public bool IsUACEnabled
        {
            get
            {
                if (_isUacEnabled == null)
                {
                    if (Environment.OSVersion.Version.Major < 6)
                    {
                        _isUacEnabled = false;
                    }
                    else
                    {
                        using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System"))
                        {
                            if (key != null)
                            {
                                var enableLua = key.GetValue("EnableLUA");
                                int value;
                                if (enableLua != null && int.TryParse(enableLua.ToString(), out value) && value == 0)
                                {
                                    _isUacEnabled = false;
                                }
                                else
                                {
                                    var promptOnSecureDesktop = key.GetValue("PromptOnSecureDesktop");
                                    var consentPromptBehaviorAdmin = key.GetValue("ConsentPromptBehaviorAdmin");

                                    var secureDesktop = promptOnSecureDesktop != null &&
                                                        int.TryParse(promptOnSecureDesktop.ToString(), out value) &&
                                                        value > 0;

                                    var behavior = consentPromptBehaviorAdmin != null &&
                                                   int.TryParse(consentPromptBehaviorAdmin.ToString(), out value) &&
                                                   value > 0;

                                    _isUacEnabled = secureDesktop || behavior;
                                }
                            }
                            else
                            {
                                _isUacEnabled = false;
                            }
                        }
                    }
                }

                return _isUacEnabled.GetValueOrDefault();
            }
        }

        public bool IsConfiguredManually
        {
            get { return NetworkSettings.ModemSettings.IsConfiguredManually; }
        }

        /// <summary>
        /// Each access opens a new RasPhoneBook from the current user's phone book path.
        /// </summary>
        public RasPhoneBook PhoneBook
        {
            get
            {
                var path = RasPhoneBook.GetPhoneBookPath(RasPhoneBookType.User);
                var book = new RasPhoneBook();
                book.Open(path);
                return book;
            }
        }

        #region GPRS settings

        private static SettingsManager _settingsManager;

        /// <summary>
        /// Looks up GPRS settings by mobile country code and network code. With no match it falls
        /// back to the entry named after the configured modem brand. It returns null when neither
        /// matches or when no list exists.
        /// </summary>
        public GprsSetting GetGPRSSettings(string mcc, string mnc)
        {
            var items = _settingsManager.GprsSettings.Settings;
            if (items != null)
            {
                var value = items.FirstOrDefault(o => o.MCC == mcc && o.MNC == mnc);
                if (value == null)
                {
                    value = items.FirstOrDefault(o => o.Name == _settingsManager.Settings.NetworkSettings.ModemSettings.Brand);
                }
                return value;
            }

            return null;
        }

        #endregion

        #region Actions

        /// <summary>
        /// Triggers a normal, unforced connection check.
        /// </summary>
        public void OnModemDisconnected()
        {
            CheckAndConnect();
        }

        #endregion

        #region Interface manipulation

        /// <summary>
        /// Makes one wrapper the connected one. Every other connected wrapper is disconnected, and
        /// the event fires only when the chosen wrapper was not already marked. With null, the
        /// flags are cleared without calling Disconnect.
        /// </summary>
        private void SetActiveInterface(INetworkInterfaceWrapper activeInterface)
        {
            try
            {
                if (activeInterface != null)
                {
                    foreach (var wrapper in Interfaces.Where(o => o.IsConnected && o != activeInterface))
                    {
                        wrapper.Disconnect();
                    }
                    if (!activeInterface.IsConnected)
                    {
                        activeInterface.IsConnected = true;
                        Logger.InfoFormat("Активный интерфейс: {0}", activeInterface);
                        OnActiveInterfaceChanged(activeInterface);
                    }
                }
                else
                {
                    foreach (var networkInterface in Interfaces.Where(o => o.IsConnected))
                    {
                        networkInterface.IsConnected = false;
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Error(exception.Message, exception);
            }

            // Raised after both branches, and even after a logged exception.
            NotifyPropertyChanged("CurrentInterface");
        }

        /// <summary>
        /// Matches by UnicastIP string. No match passes null, which clears every connected flag.
        /// </summary>
        private void SetActiveInterface(string address)
        {
            try
            {
                var activeInterface = Interfaces.FirstOrDefault(o => o.Interface.UnicastIP == address);
                SetActiveInterface(activeInterface);
            }
            catch (Exception exception)
            {
                Logger.Error(exception.Message, exception);
            }
        }
        #endregion

        #region Connection Checking

        /// <summary>
        /// Makes a round trip through the payments service. Timeouts, communication errors and HTTP
        /// status errors are logged as info, anything else as an error, and all of them give false.
        /// </summary>
        private bool Ping()
        {
            try
            {
                using (var client = PaymentsService)
                {
                    client.Ping();
                    return true;
                }
            }
            catch (TimeoutException)
            {
                Logger.Info("Соединение может отсутствовать");
            }
            catch (CommunicationException)
            {
                Logger.Info("Соединение может отсутствовать");
            }
            catch (StatusCodeException ex)
            {
                Logger.Info($"З'єднання відсутнє. HttpCode: {ex.StatusCode} ({(int)ex.StatusCode}){(string.IsNullOrEmpty(ex.Message) ? "" : $", Message: {ex.Message}")}.");
            }
            catch (Exception exception)
            {
                Logger.Error("Соединение отсутствует", exception);
            }
            return false;
        }

        /// <summary>
        /// Turns one check result into state changes and events. Transitions are detected against
        /// IsNetworkConnected, which still holds the previous result because IsConnected is written
        /// only in the finally block.
        /// </summary>
        private void UpdateState(bool hasConnection)
        {
            try
            {
                var receivePaymentsAlways = _remoteController.AllowOfflineWork;

                if (!hasConnection)
                {
                    // The loss time is set only on the first failed check and kept through later
                    // ones, so the timeout below counts from the original loss.
                    if (!ConnectionLostTime.HasValue)
                        ConnectionLostTime = DateTime.Now;
                }
                else
                    ConnectionLostTime = null;

                if (!IsNetworkConnected & hasConnection)
                {
                    Logger.InfoFormat("Соединение установлено через интерфейс {0}", CurrentInterface);
                    OnConnectionEstablished();
                }

                if (IsNetworkConnected && !hasConnection)
                {
                    Logger.Warn("Сетевое соединение отсутствует");
                    OnConnectionBroken();
                }
                
                // Payments are enabled when connected or when offline work is allowed. The
                // non-short-circuit operators give the same result here because every operand is a
                // plain boolean.
                if (!ReceivePaymentsEnabled & (hasConnection | receivePaymentsAlways))
                {
                    ReceivePaymentsEnabled = true;
                    OnEnableReceivePayments();
                }

                // Disabled only when offline work is not allowed and the loss is older than
                // ConnectionTimeout. Example: a loss at 12:00 with a 10-minute timeout disables
                // payments at the first check after 12:10. Any payment in progress is waited out
                // first, in 200 ms steps.
                if (ReceivePaymentsEnabled & !hasConnection & !receivePaymentsAlways)
                {
                    if (ConnectionLostTime.GetValueOrDefault().AddMinutes(NetworkSettings.ConnectionTimeout.TotalMinutes) < DateTime.Now)
                    {
                        while (PaymentProcessing.IsBusy)
                        {
                            Thread.Sleep(200);
                        }
                        ReceivePaymentsEnabled = false;
                        OnDisableReceivePayments();
                    }
                }

                // The priority timer runs only while a secondary interface is active.
                if (IsSecondaryInterfaceUsed)
                {
                    if (!_priorityCheckTimer.Enabled)
                    {
                        _priorityCheckTimer.Start();
                    }
                }
                else if (_priorityCheckTimer.Enabled)
                {
                    _priorityCheckTimer.Stop();
                }
            }
            catch (Exception exception)
            {
                Logger.Error(exception.Message, exception);
            }
            finally
            {
                // Always written, even after an exception, so the next call compares against this
                // result.
                IsConnected = hasConnection;
            }
        }

        /// <summary>
        /// Starts a command through the shell so the runas verb can be used on Windows Vista and
        /// later. It waits at most 100 ms, ignores the exit code and output, and logs any start
        /// failure.
        /// </summary>
        private void RunProcessElevated(string process, string arguments)
        {
            try
            {
                using (var route = new Process
                {
                    StartInfo = {
                                UseShellExecute = true,
                                FileName = process,
                                Arguments = arguments,
                                WindowStyle = ProcessWindowStyle.Hidden,
                                CreateNoWindow = true
                            }
                })
                {
                    // test if UAC escalation needed
                    if (Environment.OSVersion.Version.Major >= 6)
                    {
                        // A Verb only applies when UseShellExecute is true, which is set above.
                        route.StartInfo.Verb = "runas";
                    }
                    route.Start();
                    route.WaitForExit(100);
                }
            }
            catch (Exception exception)
            {
                Logger.Error(exception.Message, exception);
            }
        }

        /// <summary>
        /// Output redirection requires UseShellExecute = false. Standard output is decoded with
        /// code page 866 and read to the end, which returns only once the process closes its
        /// output.
        /// </summary>
        private string GetProcessOutput(string process, string arguments)
        {
            using (var route = new Process
            {
                StartInfo = {
                                UseShellExecute = false,
                                FileName = process,
                                Arguments = arguments,
                                RedirectStandardOutput = true,
                                RedirectStandardError = true,
                                StandardOutputEncoding = Encoding.GetEncoding(866),
                                WindowStyle = ProcessWindowStyle.Hidden,
                                CreateNoWindow = true
                            }
            })
            {
                route.Start();
                route.WaitForExit(100);
                return route.StandardOutput.ReadToEnd();
            }
        }

        /// <summary>
        /// Hangs up every active RAS connection. A failure on one is logged and the rest are still
        /// tried.
        /// </summary>
        public void HungUpMobileConnections()
        {
            var connections = RasConnection.GetActiveConnections();
            if (connections != null && connections.Any())
            {
                foreach (var connection in connections)
                {
                    try
                    {
                        connection.HangUp(true);
                    }
                    catch (Exception exception)
                    {
                        Logger.Error(string.Format("Не удалось закрыть соединение {0}", connection), exception);
                    }
                }
            }
        }

        /// <summary>
        /// Writes three environment facts into the kiosk config: the route-updating setting, the
        /// firewall state and the highest .NET Framework version found.
        /// </summary>
        public void UpdateDbConnectionSettings()
        {
            UpdateConfig(KioskConfigParameters.IsR23RouteUpdating, NetworkSettings.EnableRouteUpdating.ToString());
            UpdateConfig(KioskConfigParameters.IsFirewallEnabled, (IsFirewallEnabled()).ToString());
            UpdateConfig(KioskConfigParameters.NetFrameworkVersion, GetNetFramework());
        }

        /// <summary>
        /// Writes only non-empty values that differ from the stored one. A null firewall state
        /// becomes an empty string through Nullable.ToString, so it is skipped.
        /// </summary>
        private void UpdateConfig(KioskConfigParameters param, string currentValue)
        {
            var prevValue = DbSettingsConfig.GetConfigValue(param);
            if (!string.IsNullOrEmpty(currentValue) && currentValue != prevValue)
            {
                Logger.InfoFormat(string.Format("Изменен параметр {0} с {1} на {2}", param, prevValue, currentValue));
                DbSettingsConfig.AddToKioskConfigSettings(param, currentValue);
            }
        }

        /// <summary>
        /// Core connection routine, run on a background thread. Unforced, it pings first and
        /// reconnects only when needed; forced, it skips the ping and walks every interface from
        /// the top. The lock plus the reset allow event serialize it with other checks and let
        /// Uninitialize wait for it.
        /// </summary>
        private void CheckAndConnect(bool forcePrimaryInterface = false)
        {
            Run.OnBackgroundThread(() =>
            {
                if (IsConnectionInProgress)
                    return;
                if (IsUninitializing)
                    return;
                lock (_connectionLocker)
                {
                    // Checked again inside the lock because Uninitialize may have started while
                    // this thread was waiting.
                    if (IsUninitializing)
                        return;
                    _connectionCheckAllowEvent.Reset();

                    var hasConnection = false;
                    if (forcePrimaryInterface)
                    {
                        Logger.Debug("Реинициализация сетевых подключений...");
                    }

                    try
                    {
                        if (!forcePrimaryInterface)
                        {
                            // On success this also marks as active the interface that owns the
                            // local address used to reach the server.
                            hasConnection = CheckConnectionExists(true);
                        }

                        if (!hasConnection)
                        {
                            Logger.Debug("Отсутствие соединения");
                        }

                        if (NetworkSettings.EnableRouteUpdating && hasConnection && HasInitialRoute)
                        {
                            WriteRouteData(CurrentInterfaceWrapper);
                        }

                        // True if any interface still reports Connected, even though the server
                        // did not answer.
                        var reconnect = hasConnection || Interfaces.Any(o => o.Interface.Status == NetworkStatus.Connected);

                        if (hasConnection == false)
                        {
                            // A full reconnect happens when forced, when no interface reports
                            // Connected, or on the second failure in a row. Example: a first
                            // failed tick with LAN still Connected only sets
                            // _previousConnectFailed; if the next tick also fails, the interfaces
                            // are redialed.
                            if (_previousConnectFailed || forcePrimaryInterface || !reconnect)
                            {
                                // Если пришла инструкция перезапустить соединение и для этого есть основания.
                                // то перезапускаем все интерфейсы так, как будто все по новой.
                                Logger.Debug("Соединение с сетью...");

                                CurrentInterface?.Disconnect();

                                var scheme = Interfaces.ToArray();

                                // When route updating is on and either a LAN is Connected or more
                                // than one present modem is not Disconnected, each interface that
                                // fails to reach the server is disconnected before the next one is
                                // tried.
                                var disconnect = NetworkSettings.EnableRouteUpdating &&
                                ((scheme.Any(o => o.Interface.Type == InterfaceType.LAN && o.Interface.Status == NetworkStatus.Connected)) ||
                                 (scheme.Count(o => o.Interface.Type == InterfaceType.Modem && o.Interface.Status != NetworkStatus.Disconnected && o.Interface.DeviceIsPresent) > 1));

                                // Interfaces are tried in list order. The first one whose connect
                                // and server check both succeed becomes active and ends the loop.
                                foreach (var interfaceWrapper in scheme)
                                {
                                    if (interfaceWrapper.Connect())
                                    {
                                        if (NetworkSettings.EnableRouteUpdating)
                                        {
                                            WriteRouteData(interfaceWrapper);
                                        }

                                        Logger.Debug("Проверка наличия соединения...");
                                        // Here the check does not set the active interface by
                                        // local address; SetActiveInterface below marks this
                                        // wrapper directly.
                                        hasConnection = CheckConnectionExists(false);
                                        Logger.Debug(hasConnection ? "Соединение с сервером успешно" : "Не удалось соедениться с сервером");
                                    }

                                    if (hasConnection)
                                    {
                                        SetActiveInterface(interfaceWrapper);
                                        break;
                                    }

                                    if (disconnect)
                                    {
                                        interfaceWrapper.Disconnect();
                                    }
                                }
                            }
                        }

                        // Kept for the next call's reconnect decision; an exception also counts as
                        // a failure.
                        _previousConnectFailed = !hasConnection;
                    }
                    catch (Exception exception)
                    {
                        Logger.Error($"Ошибка при проверке наличия соединения. {exception.Message}", exception);
                        _previousConnectFailed = true;
                    }
                    finally
                    {
                        // Runs on every path, including exceptions. State and events are updated,
                        // waiters are released, and a background modem search picks up devices
                        // that appeared in the meantime.
                        UpdateState(hasConnection);
                        _connectionCheckAllowEvent.Set();
                        SearchForModemsAsync();
                    }
                }
            }, 2);
        }

        /// <summary>
        /// Runs route print every time it is read. It is true if any parsed destination contains
        /// 0.0.0.0.
        /// </summary>
        private bool HasInitialRoute
        {
            get
            {
                // ищем маршрут по умолчанию
                var data = GetProcessOutput("route", "print 0.0.0.0");
                return ParseRoutes(data)?.FirstOrDefault(r => r.Destination.Contains("0.0.0.0")) != null;
            }
        }

        /// <summary>
        /// Pings up to twice, with a one-second pause after each failure, so a dead link costs two
        /// ping failures plus 2 s. On success the local address used to reach the server is looked
        /// up and, if requested, used to mark the active interface.
        /// </summary>
        public bool CheckConnectionExists(bool setActiveInterface = false)
        {
            var result = false;
            var address = null as String;

            for (var i = 0; i < 2; i++)
            {
                result = Ping();

                if (result)
                {
                    break;
                }
                Thread.Sleep(1000);
            }

            if (result)
            {
                address = CurrentIpAddress;
            }

            if (result && setActiveInterface && !string.IsNullOrEmpty(address))
                SetActiveInterface(address);

            return result;
        }

        /// <summary>
        /// Resolves the host of KioskApiURL and starts an IPv4 TCP connect to its port, waiting up
        /// to socketTimeout ms. The socket's local endpoint then gives the local address the system
        /// chose for reaching the server. Any failure, including the timeout thrown below, yields
        /// false and a null address.
        /// </summary>
        private static bool ConnectionExistsInternal(out String address, int socketTimeout = 10000)
        {
            try
            {
                var uri = new Uri(NetworkSettings.KioskApiURL);
                var addresses = Dns.GetHostEntry(uri.Host).AddressList;
                using (var TcpSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
                {
                    IAsyncResult asyncResult = TcpSocket.BeginConnect(addresses, uri.Port, null, null);
                    if (asyncResult.AsyncWaitHandle.WaitOne(socketTimeout, true))
                    {
                        address = ((IPEndPoint)TcpSocket.LocalEndPoint).Address.ToString();
                    }
                    else
                    {
                        throw new TimeoutException();
                    }
                }
                return true;
            }
            catch (Exception)
            {
                address = null;
                return false;
            }
        }

        /// <summary>
        /// Uses a 1000 ms connect timeout; null when the connect fails.
        /// </summary>
        private string CurrentIpAddress
        {
            get
            {
                String ip;
                ConnectionExistsInternal(out ip, 1000);
                return ip;
            }
        }
        #endregion

        /// <summary>
        /// Set only by UpdateState. It starts false, so the first check decides whether payments
        /// get enabled.
        /// </summary>
        public bool ReceivePaymentsEnabled { get; private set; }

        #region Static methods

        /// <summary>
        /// Reads EnableFirewall from the standard-profile policy key: 1 gives true, and a missing
        /// key or value gives false. If reading throws, for example when the value is not an
        /// integer, the COM firewall manager is asked instead.
        /// </summary>
        public static bool? IsFirewallEnabled()
        {
            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey(@"System\CurrentControlSet\Services\SharedAccess\Parameters\FirewallPolicy\StandardProfile"))
                {
                    var enableFirewall = (int?)key?.GetValue("EnableFirewall");
                    return enableFirewall == 1;
                }
            }
            catch
            {
                return GetFirewallStatusWinApi();
            }
        }

        /// <summary>
        /// Creates the HNetCfg.FwMgr COM object by ProgID and reads the current profile's
        /// FirewallEnabled flag; any failure gives null.
        /// </summary>
        private static bool? GetFirewallStatusWinApi()
        {
            try
            {
                var tNetFwMgr = Type.GetTypeFromProgID("HNetCfg.FwMgr", false);
                var netFwMgr = (INetFwMgr)Activator.CreateInstance(tNetFwMgr);
                return netFwMgr.LocalPolicy.CurrentProfile.FirewallEnabled;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Takes the NDP subkey names, drops the first character and parses the rest with the
        /// invariant culture. For example, v4 gives 4 and v3.5 gives 3.5; names that do not parse
        /// are skipped. The largest value is reported, as in ".NET Framework 4". A missing key or
        /// no parseable name ends in null.
        /// </summary>
        private static string GetNetFramework()
        {
            try
            {
                string[] subKeyNames;
                var baseKey = Registry.LocalMachine;
                var fx = baseKey.OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP");
                subKeyNames = fx.GetSubKeyNames();

                List<double> values = new List<double>();

                foreach (var subKeyName in subKeyNames)
                {
                    double d;
                    if (Double.TryParse(subKeyName.Remove(0, 1), NumberStyles.Any, CultureInfo.InvariantCulture, out d))
                        values.Add(Convert.ToDouble(subKeyName.Remove(0, 1), CultureInfo.InvariantCulture));
                }

                double version = values.OrderByDescending(v => v).First();

                return $".NET Framework {version}";
            }
            catch
            {
                return null;
            }
        }
        #endregion

        #region NotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Passes the request on to every wrapped interface, skipping null entries.
        /// </summary>
        public void DoNotCloseConnection()
        {
            Interfaces.Foreach(o =>
            {
                o?.Interface?.DoNotCloseConnection();
            });
        }

        #endregion

    }
}
