/*
 * Runs the kiosk's service menu page in WPF. It shows and tests the bill validator, POS terminal,
 * NFC reader, coin acceptor, barcode reader and modem, edits and saves settings, tails the
 * application log, shows the terminal certificate and drives encashment. The constructor wires the
 * timers, the log-copy worker and the routed ToggleButton handlers. OnPageLoaded fills the forms,
 * TabControl_SelectionChanged refreshes each tab as it is selected and subscribes to validator
 * events, and OnPageUnloaded unsubscribes them and saves settings. Encashment goes from
 * ButtonEncashClick to ButtonEncashClickInternal, which prints a check, moves bills from the
 * payout module to the stacker (finished later in ValidatorOnSmartEmptied) or calls
 * PartialEncashmentButton_Click, which may sync time before DoEncashment runs. The static fields
 * _partialEncashProcessEvent and _nextBanknoteMoveAllowedAt, and the instance fields
 * currentCassetteId and _inProcessOfMovingBills, carry encashment state between these steps.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Deployment.Application;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Printing;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using AuthorizeLocker;
using Dispatcher.Context;
using Dispatcher.Controls.Inputs;
using Dispatcher.Helpers;
using Dispatcher.SystemTasks;
using Interfaces;
using Interfaces.BarcodeReader;
using Interfaces.BarcodeReader.Events;
using Interfaces.CashValidator;
using Interfaces.CashValidator.Enums;
using Interfaces.CashValidator.Events;
using Interfaces.DB;
using Interfaces.DB.Enums;
using Interfaces.Device;
using Interfaces.Device.CoinAcceptor;
using Interfaces.Device.Dispenser;
using Interfaces.Device.Readers;
using Interfaces.Device.Readers.Nfc;
using Interfaces.Event;
using Interfaces.Modules;
using Interfaces.Network;
using Interfaces.PaymentReceiver;
using Interfaces.PosTerminal;
using Interfaces.PosTerminal.Models;
using Interfaces.Printers;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.ATCommands;
using Garvifen.BusinessObjects.Commands;
using Garvifen.BusinessObjects.Devices;
using Garvifen.BusinessObjects.Exceptions;
using Garvifen.BusinessObjects.Payments;
using Garvifen.BusinessObjects.PR;
using Garvifen.BusinessObjects.Printers;
using Garvifen.BusinessObjects.SystemEvent;
using Garvifen.Dispatcher.Infrastructure.Providers;
using Garvifen.TerminalServer.PaymentsService;
using Garvifen.TerminalServer.UpdatesService;
using SettingsConfig;
using SettingsConfig.PPPSettings;
using SettingsConfig.Sections;
using SoftwareUpdate;
using Utilities;
using Utilities.ExtensionHelpers;
using Utilities.RunProcessHelpers;
using static Dispatcher.Context.DBContext;
using CommandResult = Interfaces.CommandResult<Interfaces.CardData>;


#pragma warning disable 1591
namespace Dispatcher.ServiceMenu
{
    /// <summary>
    /// Логика взаимодействия для ServiceMenu.xaml
    /// </summary>
    public partial class ServiceMenuBase
    {
        #region fields

        /// <summary>
        /// Guards RunEncashWaiter and StopEncashWaiter, which can be called from background
        /// threads, so the Tick handler is attached and detached in pairs and the waiter timer is
        /// never subscribed twice. The lock object is static, so it is shared by every page
        /// instance.
        /// </summary>
        private static object _encashWaiterLock = new object();
        /// <summary>
        /// A gate for partial encashment that starts signaled. PartialEncashmentButton_Click tests
        /// it with WaitOne(0), resets it while a run is in progress and sets it again when the run
        /// ends. A second click during a run therefore returns at once instead of blocking. The
        /// event is static, so a new page instance created by ButtonReturnClick or
        /// ResetConfigButtonClick still sees a run that is in progress.
        /// </summary>
        private static ManualResetEvent _partialEncashProcessEvent = new ManualResetEvent(true);

        /// <summary>
        /// Copies log files and Windows event journals to a removable drive (WorkerDoWork) and
        /// reports progress to the UI. OnPageUnloaded disposes it and sets it to null.
        /// </summary>
        private BackgroundWorker worker;
        /// <summary>
        /// The ScrollViewer inside LbxMain. ScrollToEnd finds it in the visual tree on first need
        /// and then reuses it.
        /// </summary>
        private ScrollViewer scroller;
        /// <summary>
        /// Makes the first ScrollToEnd call scroll to the bottom even when the auto-scroll checkbox
        /// is unchecked. That call clears it.
        /// </summary>
        private bool isFirstLaunch = true;
        /// <summary>
        /// Read takes this with Monitor.TryEnter, so a timer tick that arrives while a read is
        /// still running skips that read instead of waiting for it.
        /// </summary>
        private readonly object locker = new object();
        /// <summary>
        /// Holds every log entry parsed since the page opened. LbxMain is bound to a filtered query
        /// over it that UpdateItemSource rebuilds.
        /// </summary>
        private readonly ObservableCollection<LogItem> dataSource = new ObservableCollection<LogItem>();

        private string _validatorModel;
        private string _validatorState;
        private string _posModel;
        private string _posLibVersionText;
        private string _nfcReaderModel;
        private string _posState;
        /// <summary>
        /// Cached product values for dispenser cells 1 to 4. FillDeviceControls loads them and the
        /// Cell1 to Cell4 setters update them.
        /// </summary>
        private int? _cell1;
        private int? _cell2;
        private int? _cell3;
        private int? _cell4;
        private ATCommandData _selectedATCommad;

        private bool _allowChangeThemePeriod;
        private string _barcodeReaderStatus;
        private string _barcodeReaderResult;
        private string _barcodeReaderDeviceInfo;
        private string _barcodeReaderSerial;
        private bool _validatorIsPayout;
        private IConnectionManager _connectionManager;
        private IDBCassetteManager _cassetteManager;

        /// <summary>
        /// Byte position in the log file that reading has reached. Each Read starts here and moves
        /// it to the end of the file, so only text appended since the last read is parsed.
        /// </summary>
        private long currentOffset;
        /// <summary>
        /// One-second timer that calls Read. It is started when the Logs tab is selected, which
        /// gives a live log tail.
        /// </summary>
        private readonly DispatcherTimer timer;
        /// <summary>
        /// Cassette that encashment works on. It is taken from PaymentContext.LastOpenCassetteId
        /// when the page is built and is refreshed in ButtonEncashClickInternal after a partial
        /// encashment has installed a new cassette.
        /// </summary>
        private long currentCassetteId = PaymentContext.LastOpenCassetteId;
        /// <summary>
        /// Static, so every page instance shares the one resolved provider. The TODataProvider
        /// property resolves it on first use.
        /// </summary>
        private static ITODataProvider _TODataProvider;
        private static IRemoteController _remoteController;
        /// <summary>
        /// Sends the record of a previously encashed cassette to the payments service.
        /// ButtonEncashClickInternal uses it only after a partial encashment.
        /// </summary>
        private readonly PaymentsSender.Senders.EncashmentSender _encashmentSender;
        /// <summary>
        /// Backing field for the Path property, filled on first access.
        /// </summary>
        private string path;
        /// <summary>
        /// Set by a successful DoEncashment run in partial mode. The next full encashment then
        /// installs a new cassette, sends the pending cassette record and clears this flag before
        /// it counts bills.
        /// </summary>
        private bool _partialEncashmentWasCarriedOut;
        /// <summary>
        /// Lock shared by SetInProcessOfMovingBills and ValidatorOnSmartEmptied, so that the check
        /// and clear of _inProcessOfMovingBills happen as one step.
        /// </summary>
        private readonly object _smartEmptiedLocker = new object();
        /// <summary>
        /// True between a successful MoveAllBillsFromPayoutToStacker call and the SmartEmptied
        /// event that follows it. ValidatorOnSmartEmptied goes on to encashment only when it finds
        /// this set, and clears it under the lock so the encashment starts once.
        /// </summary>
        private volatile bool _inProcessOfMovingBills;
        /// <summary>
        /// Set by UpdateTimeCallback once a time sync has completed. After that, encashments from
        /// this page instance skip the sync step even when SyncTimeOnEncashment is on.
        /// </summary>
        private bool timeIsSynchronized;
        /// <summary>
        /// Worker created anew for each time sync. CheckUpdateTimeStatus reports its countdown
        /// through this field, so it must run on this worker.
        /// </summary>
        private BackgroundWorker timeSynchronizerThread;
        private readonly IDBDispenserManager _dispenserManager;
        private string _nfcReaderReadValueModel;
        private string _coinAcceptorValueText;
        private string _coinAcceptorModel;
        /// <summary>
        /// Redraws the "please wait" text with a growing row of dots every 700 ms while an
        /// encashment is running. RunEncashWaiter starts it and StopEncashWaiter stops it.
        /// </summary>
        private readonly DispatcherTimer _encashWaiterTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(700) };
        private readonly string _encashMsg = "Зачекайте будь ласка";
        private BitmapImage _encashmentCheckImageSource;
        /// <summary>
        /// Earliest time another bill move from the payout module to the stacker may start; null
        /// means now. ValidatorOnSmartEmptied sets it to 30 minutes ahead. A successful encashment
        /// and a payout error clear it. It is static, so the wait still applies after the page is
        /// recreated.
        /// </summary>
        private static DateTime? _nextBanknoteMoveAllowedAt;
        /// <summary>
        /// Length of the wait between bill moves. The same constant is also passed as the timeout
        /// argument of many pop-ups and dialogs on this page.
        /// </summary>
        private const int BanknoteMoveIntervalMinutes = 30;
        /// <summary>
        /// Number of dots EncashWaiterTimer_Tick draws next. It cycles 0, 1, 2, 3 and then back to
        /// 0.
        /// </summary>
        private int _dotIndex;
        private const int MaxDots = 3;

        /// <summary>
        /// Tabs that DisableTabItems turned off. It is non-null while an encashment holds the UI.
        /// EnableTabItems turns exactly these tabs back on and clears the field, so tabs that were
        /// already disabled stay disabled.
        /// </summary>
        private ICollection<TabItem> _disabledTabItems;
        private IDBPayoutManager _payoutManager;
        private IPaymentsReceiver _paymentsReceiver;
        /// <summary>
        /// POS types that may use an Ethernet connection. PosType_SelectionChanged forces every
        /// other type to Serial.
        /// </summary>
        private readonly string[] _posWithEthConnection = { PaymentMethod.POSTerminalEVM.ToString(), PaymentMethod.POSTerminalMT830.ToString() };

        /// <summary>
        /// Set as soon as DoEncashment starts. GetEnableButtonEncash then keeps the Encash tab
        /// enabled even after the cassette is empty. OnPageLoaded clears it.
        /// </summary>
        private bool _isEncashed;
        private IDBKioskData _kioskData;
        /// <summary>
        /// Cached per process from kiosk properties: the first read fixes the value until restart.
        /// </summary>
        private static bool? _allowEditSettingsAboveSkin;
        private static bool? _useTeleramBotTO;

        #endregion

        #region properties

        /// <summary>
        /// Read from ModuleContext on every access, so after a validator search or re-init it
        /// refers to the current device. It may be null when no validator was found, which is why
        /// most uses test it with ?.
        /// </summary>
        private ICashValidator validator => ModuleContext.CashValidator;

        private IConnectionManager ConnectionManager => _connectionManager ?? (_connectionManager = DependencyManager.Resolve<IConnectionManager>());

        private IDBCassetteManager CassetteManager => _cassetteManager ?? (_cassetteManager = DependencyManager.Resolve<IDBCassetteManager>());

        public ITODataProvider TODataProvider => _TODataProvider ?? (_TODataProvider = DependencyManager.Resolve<ITODataProvider>());

        public static IRemoteController RemoteController => _remoteController ?? (_remoteController = DependencyManager.Resolve<IRemoteController>());

        /// <summary>
        /// True when no wait is pending or the wait has passed. For example, if SmartEmptied fired
        /// at 10:00, the next full move is refused until 10:30.
        /// </summary>
        protected bool BanknoteMoveAllowed => _nextBanknoteMoveAllowedAt <= DateTime.Now || _nextBanknoteMoveAllowedAt == null;

        private IDBPayoutManager PayoutManager => _payoutManager ?? (_payoutManager = DependencyManager.Resolve<IDBPayoutManager>());

        private IPaymentsReceiver PaymentsReceiver => _paymentsReceiver ?? (_paymentsReceiver = DependencyManager.Resolve<IPaymentsReceiver>());

        protected IDBKioskData KioskData => _kioskData ?? (_kioskData = DependencyManager.Resolve<IDBKioskData>());

        /// <summary>
        /// Raw kiosk property string, or null when KioskData could not be resolved. FillControls
        /// shows "1000" when it is empty.
        /// </summary>
        protected string CasetteCapacityValue => KioskData?.GetKioskProperty(KioskPropertyKeys.CasetteCapacity);

        protected string UserLogin { get; private set; }
        protected string UserName { get; private set; }

        #endregion

        /// <summary>
        /// The page is built here. InitializeComponent must run first, because the handlers and the
        /// later code refer to named XAML controls.
        /// </summary>
        public ServiceMenuBase()
        {
            InitializeComponent();
            UserLogin = ServiceMenuContext.Instance.UserLogin;
            UserName = ServiceMenuContext.Instance.UserName;

            // Drives the log tail. It is only started in TabControl_SelectionChanged.
            timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            timer.Tick += TimerElapsed;
            PreviewMouseDown += OnPreviewMouseDown;

            worker = new BackgroundWorker { WorkerReportsProgress = true };
            worker.DoWork += WorkerDoWork;
            worker.ProgressChanged += WorkerProgressChanged;
            worker.RunWorkerCompleted += WorkerRunWorkerCompleted;

            // Both Checked and Unchecked of any ToggleButton on the page, including the log level
            // filters, bubble to this one handler, which rebuilds the filtered log view.
            AddHandler(ToggleButton.CheckedEvent, new RoutedEventHandler(ToggleButtonChecked));
            AddHandler(ToggleButton.UncheckedEvent, new RoutedEventHandler(ToggleButtonChecked));

            _dispenserManager = DependencyManager.Resolve<IDBDispenserManager>();

            // The encashment sender receives the lazily resolved cassette and connection managers,
            // so resolving them happens here at construction.
            _encashmentSender = new PaymentsSender.Senders.EncashmentSender(CassetteManager, ConnectionManager);

            Loaded += ServiceMenuBase_Loaded;
            Unloaded += ServiceMenuBase_Unloaded;
        }

        /// <summary>
        /// Runs once: it detaches itself first. While the page is shown it replaces the override
        /// for the "are_you_here_new_client" key. The Unloaded handler writes the other value back.
        /// </summary>
        private void ServiceMenuBase_Loaded(object sender, RoutedEventArgs e)
        {
            Loaded -= ServiceMenuBase_Loaded;
            ModuleContext.ClientServiceContext.UpdateOverrideUids(new Dictionary<string, string>() { { "are_you_here_new_client", "2879" } });
        }

        private void ServiceMenuBase_Unloaded(object sender, RoutedEventArgs e)
        {
            Unloaded -= ServiceMenuBase_Unloaded;
            ModuleContext.ClientServiceContext.UpdateOverrideUids(new Dictionary<string, string>() { { "are_you_here_new_client", "2187" } });
        }

        /// <summary>
        /// Builds the page through the default constructor and then reselects a tab.
        /// ResetConfigButtonClick uses this to show a fresh page on the same tab.
        /// </summary>
        public ServiceMenuBase(int selectedIndex)
            : this() //первый конструктор вызваем для инициализации всех компонентов
        {
            //второй конструктор используем для обновления поля SelectedIndex после обновлении данных в сервисном меню
            TabControl.SelectedIndex = selectedIndex;
        }

        /// <summary>
        /// Computed once and cached. It is the system drive root plus
        /// Dispatcher\Logs\Dispatcher_{terminal id}.log. For example, with SystemDirectory
        /// C:\Windows\system32 and terminal id 1234 the path is
        /// C:\Dispatcher\Logs\Dispatcher_1234.log.
        /// </summary>
        private string Path => String.IsNullOrEmpty(path)
            ? path = System.IO.Path.GetPathRoot(Environment.SystemDirectory)
                     + string.Format("Dispatcher\\Logs\\Dispatcher_{0}.log", Garvifen.Terminal.Modules.Certificates.GetTerminalID(Garvifen.Terminal.Modules.Certificates.GetTerminalCertificate()))
            : path;

        /// <summary>
        /// UpdateEncashmentType refreshes this from the validator each time it runs, and the XAML
        /// uses it to show payout-only parts of the Encash tab.
        /// </summary>
        public bool ValidatorIsPayout
        {
            get => _validatorIsPayout;
            set
            {
                _validatorIsPayout = value;
                NotifyPropertyChanged(nameof(ValidatorIsPayout));
            }
        }

        public string ValidatorModelText
        {
            get => _validatorModel;
            set
            {
                _validatorModel = value;
                NotifyPropertyChanged("ValidatorModelText");
            }
        }

        public string ValidatorStateText
        {
            get => _validatorState;
            set
            {
                _validatorState = value;
                NotifyPropertyChanged("ValidatorStateText");
            }
        }

        /// <summary>
        /// False when no validator exists. TabControl_SelectionChanged and the VlaidatorBlocked
        /// event raise change notifications for it, because it is computed and has no backing
        /// field.
        /// </summary>
        public bool IsValidatorBlocked => validator?.IsBlocked == true;

        public string PosModelText
        {
            get => _posModel;
            set
            {
                _posModel = value;
                NotifyPropertyChanged("PosModelText");
            }
        }

        public string PosLibVersionText
        {
            get => _posLibVersionText;
            set
            {
                _posLibVersionText = value;
                NotifyPropertyChanged("PosLibVersionText");
            }
        }

        public string PosStateText
        {
            get => _posState;
            set
            {
                _posState = value;
                NotifyPropertyChanged("PosStateText");
            }
        }

        public string NfcReaderReadValueText
        {
            get => _nfcReaderReadValueModel;
            set
            {
                _nfcReaderReadValueModel = value;
                NotifyPropertyChanged("NfcReaderReadValueText");
            }
        }

        public string NfcReaderModelText
        {
            get => _nfcReaderModel;
            set
            {
                _nfcReaderModel = value;
                NotifyPropertyChanged("NfcReaderModelText");
            }
        }

        public string CoinAcceptorValueText
        {
            get => _coinAcceptorValueText;
            set
            {
                _coinAcceptorValueText = value;
                NotifyPropertyChanged("CoinAcceptorValueText");
            }
        }

        public string CoinAcceptorModel
        {
            get => _coinAcceptorModel;
            set
            {
                _coinAcceptorModel = value;
                NotifyPropertyChanged("CoinAcceptorModel");
            }
        }

        /// <summary>
        /// A new array on every read: "Auto" and "USB" first, then the serial ports the system
        /// reports, for example {"Auto", "USB", "COM1", "COM3"}.
        /// </summary>
        public string[] PrinterPorts
        {
            get
            {
                var list = new List<string> { "Auto", "USB" };
                list.AddRange(SerialPort.GetPortNames());
                return list.ToArray();
            }
        }

        public BitmapImage EncashmentCheckImageSource
        {
            get => _encashmentCheckImageSource;
            set
            {
                // Skips the change notification when the same image is set again.
                if (Equals(_encashmentCheckImageSource, value))
                {
                    return;
                }
                _encashmentCheckImageSource = value;
                NotifyPropertyChanged(nameof(EncashmentCheckImageSource));
            }
        }

        /// <summary>
        /// Character sizes offered in the printer settings list.
        /// </summary>
        public int[] PrinterCharSize
        {
            get { return new[] { 6, 7, 8, 10, 12, 14, 16, 18, 20 }; }
        }

        public int[] PrinterMarginLeft
        {
            get { return new[] { 0, 5, 10, 15, 20, BanknoteMoveIntervalMinutes, 40, 50 }; }
        }

        public int[] PrinterMarginRight
        {
            get { return new[] { 0, 5, 10, 15, 20, BanknoteMoveIntervalMinutes, 40, 50 }; }
        }

        /// <summary>
        /// Reading this list also sets CanSelectDisplay and raises a notification for it. The
        /// leading empty string stands for no display. Display selection is allowed only when at
        /// least one screen was found; for example, two screens give three items and true.
        /// </summary>
        public string[] Displays
        {
            get
            {
                var list = new List<string> { string.Empty };
                list.AddRange(Screen.Screens?.Select(x => x.DisplayName).ToArray() ?? new string[0]);
                CanSelectDisplay = list.Count > 1;
                NotifyPropertyChanged(nameof(CanSelectDisplay));
                return list.ToArray();
            }
        }

        public bool CanSelectDisplay { get; set; }

        /// <summary>
        /// The leading empty string lets a device have no port selected. After it come the serial
        /// port names reported at the time of the call.
        /// </summary>
        public string[] AvailablePorts
        {
            get
            {
                var list = new List<string> { string.Empty };
                list.AddRange(SerialPort.GetPortNames());
                return list.ToArray();
            }
        }

        /// <summary>
        /// Read from the SkinPriority kiosk property on first use and cached in a static field.
        /// Only the exact value "1" gives true.
        /// </summary>
        public bool AllowEditSettingsAboveSkin
        {
            get
            {
                if (_allowEditSettingsAboveSkin != null)
                {
                    return _allowEditSettingsAboveSkin.Value;
                }

                _allowEditSettingsAboveSkin = KioskData.GetKioskProperty(KioskPropertyKeys.SkinPriority) == "1";
                return _allowEditSettingsAboveSkin.Value;
            }
        }

        /// <summary>
        /// Same caching as AllowEditSettingsAboveSkin. If KioskData is null the comparison is
        /// false, so false is cached for the whole process.
        /// </summary>
        public bool UseTeleramBotTO => _useTeleramBotTO ?? (_useTeleramBotTO = KioskData?.GetKioskProperty(KioskPropertyKeys.UseTelegramBotTO) == "1").Value;

        /// <summary>
        /// All names of the DispenserType enum, in declaration order.
        /// </summary>
        public string[] DispenserTypes
        {
            get
            {
                return Enum.GetNames(typeof(DispenserType));
            }
        }

        /// <summary>
        /// Setting a cell registers the value through AddProduct and writes the returned product id
        /// to dispenser cell 1. A null value is ignored. When AddProduct returns no id, the backing
        /// field and the notification are both skipped. Cell2 to Cell4 follow the same steps for
        /// cells 2 to 4.
        /// </summary>
        public int? Cell1
        {
            get => _cell1;
            set
            {
                if (value == null)
                {
                    return;
                }

                int? productId = _dispenserManager.AddProduct(value.Value);
                if (productId == null)
                {
                    return;
                }

                _dispenserManager.UpdateDispenserCell(1, productId.Value);
                _cell1 = value;
                NotifyPropertyChanged(nameof(Cell1));
            }
        }

        public int? Cell2
        {
            get => _cell2;
            set
            {
                if (value == null)
                {
                    return;
                }

                int? productId = _dispenserManager.AddProduct(value.Value);
                if (productId == null)
                {
                    return;
                }

                _dispenserManager.UpdateDispenserCell(2, productId.Value);
                _cell2 = value;
                NotifyPropertyChanged(nameof(Cell2));
            }
        }

        public int? Cell3
        {
            get => _cell3;
            set
            {
                if (value == null)
                {
                    return;
                }

                int? productId = _dispenserManager.AddProduct(value.Value);
                if (productId == null)
                {
                    return;
                }

                _dispenserManager.UpdateDispenserCell(3, productId.Value);
                _cell3 = value;
                NotifyPropertyChanged(nameof(Cell3));
            }
        }

        public int? Cell4
        {
            get => _cell4;
            set
            {
                if (value == null)
                {
                    return;
                }

                int? productId = _dispenserManager.AddProduct(value.Value);
                if (productId == null)
                {
                    return;
                }

                _dispenserManager.UpdateDispenserCell(4, productId.Value);
                _cell4 = value;
                NotifyPropertyChanged(nameof(Cell4));
            }
        }

        /// <summary>
        /// Resolved anew on every read. It gives null when the provider cannot be resolved.
        /// </summary>
        public List<IInstalledPrinter> InstalledPrinters => DependencyManager.Resolve<IInstalledPrinterProvider>()?.AvailablePrinters;

        public bool AllowChangeThemePeriod
        {
            get => _allowChangeThemePeriod;
            set
            {
                _allowChangeThemePeriod = value;
                NotifyPropertyChanged("AllowChangeThemePeriod");
            }
        }

        public string BarcodeReaderStatus
        {
            get => _barcodeReaderStatus;
            set
            {
                _barcodeReaderStatus = value;
                NotifyPropertyChanged("BarcodeReaderStatus");
            }
        }

        public string BarcodeReaderResult
        {
            get => _barcodeReaderResult;
            set
            {
                _barcodeReaderResult = value;
                NotifyPropertyChanged("BarcodeReaderResult");
            }
        }

        public string BarcodeReaderDeviceInfo
        {
            get => _barcodeReaderDeviceInfo;
            set
            {
                _barcodeReaderDeviceInfo = value;
                NotifyPropertyChanged("BarcodeReaderDeviceInfo");
            }
        }

        public string BarcodeReaderSerial
        {
            get => _barcodeReaderSerial;
            set
            {
                _barcodeReaderSerial = value;
                NotifyPropertyChanged("BarcodeReaderSerial");
            }
        }

        public ATCommandData SelectedATCommad
        {
            get => _selectedATCommad;
            set
            {
                _selectedATCommad = value;
                NotifyPropertyChanged("SelectedATCommad");
            }
        }

        public bool HasCertificate => Garvifen.Terminal.Modules.Certificates.HasCertificate;

        /// <summary>
        /// Runs on timeSynchronizerThread. A timeout in CheckUpdateTimeStatus throws and reaches
        /// RunWorkerCompleted as Error. The encashment mode passed to RunWorkerAsync is sent back
        /// through Result.Argument.
        /// </summary>
        private void TimeSynchronizerThreadOnDoWork(object sender, DoWorkEventArgs doWorkEventArgs)
        {
            CheckUpdateTimeStatus();
            doWorkEventArgs.Result = new BackgroundWorkerResult { Message = "Синхронизация времени перед проведением инкассации выполнена", Argument = doWorkEventArgs.Argument };
        }

        /// <summary>
        /// Continues the encashment that PartialEncashmentButton_ClickInternal deferred.
        /// Cancellation only closes the dialog. After a failed sync the message is shown and logged
        /// and the encashment still runs, with isPartialEncashment left false. After a successful
        /// sync the mode comes from the worker argument.
        /// </summary>
        private void TimeSynchronizerThreadOnRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs runWorkerCompletedEventArgs)
        {
            bool isPartialEncashment = false;
            if (runWorkerCompletedEventArgs.Cancelled)
            {
                UIDispatcher.CloseDialogWindow();
                return;
            }
            if (runWorkerCompletedEventArgs.Error != null)
            {
                UIDispatcher.ShowMessage("UnavaibleMessage", "Синхронизация с сервером не выполнена", 10);
                Logger.ErrorFormat(runWorkerCompletedEventArgs.Error.Message);
            }
            else
            {
                var result = runWorkerCompletedEventArgs.Result as BackgroundWorkerResult;
                UIDispatcher.ShowMessage("UnavaibleMessage", "Синхронизация выполнена, проведение инкассации", 5);
                Logger.InfoFormat(result?.Message);
                // A missing or non-bool argument falls back to the current false value.
                isPartialEncashment = (result.Argument as bool?).GetValueOrDefault(isPartialEncashment);
            }

            DoEncashment(isPartialEncashment);
        }

        /// <summary>
        /// Does the encashment or prints a check and reports the result in the Encash tab. It is
        /// called from a background thread (partial path) and from the time sync worker's
        /// completion, so every control change goes through Run.
        /// </summary>
        private void DoEncashment(bool isPartialEncashment = false)
        {
            // Starts the waiter, which returns early if it is already running, and marks the page
            // as having encashed before any slow work.
            RunEncashWaiter();
            _isEncashed = true;
            // Real encashment needs a non-zero cassette id, at least one bill recorded in it and
            // no removal time. For example, cassette 57 with 120 bills and no removal time goes to
            // PerformEncash. The same cassette once it has a removal time only gets a copy of the
            // check.
            int billsInCassette = PaymentContext.GetCassetteBillsInfo(currentCassetteId).Count;
            var lastRemovedEncashmentTime = PaymentContext.GetCassetteRemovedTime(currentCassetteId);
            if (currentCassetteId != 0 && billsInCassette > 0 && !lastRemovedEncashmentTime.HasValue) // id = 0 пересъем или печать чека,  billsInCassette = 0 четкое знание что купюр в кассете нет, lastRemovedEncashmentTime - повторная инкасация
            {
                // A blocking call. ShowEncashmentCheck is passed as the callback that renders the
                // check image into the Encash tab.
                var result = ModuleContext.EncashmentManager.PerformEncash(ServiceMenuContext.Instance.UserID, ServiceMenuContext.Instance.UserName, ServiceMenuContext.Instance.UserLogin, true, true, isPartialEncashment, ShowEncashmentCheck);
                Logger.Info("Обробка результатів інкасації...");
                StopEncashWaiter();
                EnableTabItems();
                // Blocks until the UI thread has applied the result, so UpdateEncashmentType below
                // sees the result and _partialEncashmentWasCarriedOut already set.
                Run.InvokeOnUiThread(Dispatcher, () =>
                {
                    if (result.Result)
                    {
                        EncashmentStatus.Text = "Інкасація успішно виконана";
                        EncashmentStatus.Foreground = Brushes.Green;
                        _partialEncashmentWasCarriedOut = isPartialEncashment;
                        // Clearing the wait lets the next full encashment move bills at once.
                        _nextBanknoteMoveAllowedAt = null;
                        UIDispatcher.ShowSuccessfulEncashmentPopUp(BanknoteMoveIntervalMinutes);
                        // The check is mailed automatically only when auto-send is ticked and an
                        // address is filled in.
                        if (EmailAutoSend.IsChecked == true && !string.IsNullOrEmpty(EMailBox.Text))
                            SendEncashmentMail();
                    }
                    else
                    {
                        EncashmentStatus.Text = result.Comment;
                        EncashmentStatus.Foreground = Brushes.OrangeRed;

                        // A missing server connection gets its own translated pop-up. Every other
                        // failure shows the result comment.
                        if (result.HasNoConnection)
                        {
                            var message = LanguageContext.TranslateWithDefault(2992, "Інкасація неможлива.\nНемає з'єднання з сервером.");
                            Logger.Info("Відображення вікна про відсутність зв'язку. (" + message + ")");
                            UIDispatcher.ShowCloseCassetteNetworkErrorPopUp(LanguageContext.TranslateWithDefault(3026, "Перевірте налаштування з'єднання та спробуйте ще."), BanknoteMoveIntervalMinutes);
                        }
                        else
                            UIDispatcher.ShowCloseCassetteErrorPopUp(result.Comment, string.Empty, BanknoteMoveIntervalMinutes);
                    }
                });
                // Refreshes the mode text and the button states after the encashment. Passing the
                // mode keeps the main button's label unchanged after a partial run.
                UpdateEncashmentType(isPartialEncashment);
            }
            else
            {
                // No cassette, an empty cassette or one already removed: only the encashment check
                // is printed, for the cassette id as it stands.
                var check = ModuleContext.EncashmentManager.PrintEncashCheck(ServiceMenuContext.Instance.UserID, ServiceMenuContext.Instance.UserName, ServiceMenuContext.Instance.UserLogin, currentCassetteId);
                StopEncashWaiter();
                Run.BeginInvokeOnUiThread(null, () =>
                {
                    if (check)
                    {
                        EncashmentStatus.Text = "Чек роздрукований";
                        EncashmentStatus.Foreground = Brushes.Green;
                    }
                    else
                    {
                        EncashmentStatus.Text = "Чек не роздрукований (див. логи для детальної інформації)";
                        EncashmentStatus.Foreground = Brushes.OrangeRed;
                    }
                });
            }

            //Перезапускаем таймер скринсейвера
            UIDispatcher.StartTimer();
        }

        /// <summary>
        /// Completion callback of SyncUpdateTime. It only raises the flag that
        /// CheckUpdateTimeStatus polls.
        /// </summary>
        private void UpdateTimeCallback(object sender, RunWorkerCompletedEventArgs eventArgs)
        {
            Run.OnBackgroundThread(() =>
            {
                timeIsSynchronized = true;
            });
        }

        /// <summary>
        /// Starts the server time sync and polls the flag once a second, reporting the countdown
        /// each time. Trace: it reports 10, 9 … 0 with a one-second sleep after each report, and
        /// throws TimeoutException after the sleep that follows 0. That is 11 reports and about 11
        /// seconds in all. It must run on timeSynchronizerThread, because it calls ReportProgress
        /// on that field.
        /// </summary>
        private void CheckUpdateTimeStatus()
        {
            var updateTimeCallback = new RunWorkerCompletedEventHandler(UpdateTimeCallback);
            ModuleContext.RemoteController.SyncUpdateTime(updateTimeCallback);
            var countdown = 10;
            while (!timeIsSynchronized)
            {
                timeSynchronizerThread.ReportProgress(countdown);
                Thread.Sleep(1000);
                if (countdown <= 0)
                {
                    throw (new TimeoutException("Синхронизация времени неуспешна"));
                }

                countdown--;
            }
        }

        /// <summary>
        /// Shows the remaining countdown that CheckUpdateTimeStatus reported, appended to the wait
        /// message.
        /// </summary>
        private void TimeSynchronizerThreadOnProgressChanged(object sender, ProgressChangedEventArgs progressChangedEventArgs)
        {
            UIDispatcher.ShowMessage("UnavaibleMessage", "Подождите, выполняется синхронизация времени с сервером " + progressChangedEventArgs.ProgressPercentage,
                                     10);
        }

        private void OnPreviewMouseDown(object sender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            //запускаем таймер скринсейвера
            UIDispatcher.StartTimer();
        }

        /// <summary>
        /// Shared by Checked and Unchecked of every ToggleButton on the page, through the routed
        /// handlers added in the constructor.
        /// </summary>
        private void ToggleButtonChecked(object sender, RoutedEventArgs routedEventArgs)
        {
            UpdateItemSource();
        }

        /// <summary>
        /// Rebuilds the log view from the filter checkboxes. Levels whose box is unchecked
        /// (IsChecked == false) are hidden. A box in the indeterminate (null) state counts as
        /// shown. The Where query is not an observable collection, so Read calls this again after
        /// adding entries in order for them to appear.
        /// </summary>
        private void UpdateItemSource()
        {
            try
            {
                var filter = new List<LogItemType>();
                if (FilterInfo.IsChecked == false)
                {
                    filter.Add(LogItemType.Info);
                }

                if (FilterDebug.IsChecked == false)
                {
                    filter.Add(LogItemType.Debug);
                }

                if (FilterError.IsChecked == false)
                {
                    filter.Add(LogItemType.Error);
                }

                if (FilterWarn.IsChecked == false)
                {
                    filter.Add(LogItemType.Warn);
                }

                if (FilterFatal.IsChecked == false)
                {
                    filter.Add(LogItemType.Fatal);
                }

                LbxMain.ItemsSource = dataSource.Where(o => !filter.Contains(o.Type));
                ScrollToEnd();
            }
            catch (Exception ex)
            {
                Logger.Debug(ex.Message, ex);
            }
        }

        /// <summary>
        /// After the first call, it scrolls only when the list has items and auto-scroll is ticked.
        /// The ScrollViewer is looked up on demand. If the template is not applied yet it is null,
        /// and the lookup is tried again on the next call.
        /// </summary>
        private void ScrollToEnd()
        {
            if (isFirstLaunch || (LbxMain.Items.Count > 0 && ScrollToEndCheckBox.IsChecked.GetValueOrDefault()))
            {
                isFirstLaunch = false;
                if (scroller == null)
                {
                    scroller = Controls.Helpers.VisualHelpers.FindVisualChildren<ScrollViewer>(LbxMain).FirstOrDefault();
                }

                if (scroller != null)
                    scroller.ScrollToBottom();
            }
        }

        /// <summary>
        /// Disables the validator only when its port is open. Errors are logged, so OnPageUnloaded
        /// can go on with cleanup.
        /// </summary>
        private void DisableValidator()
        {
            if (validator?.IsOpen == true)
            {
                try
                {
                    validator.Disable();
                }
                catch (Exception e)
                {
                    Logger.Error(e.Message);
                }
            }
        }

        /// <summary>
        /// The validator event handlers below keep ValidatorStateText and the Test, Re-init and
        /// Stack buttons in step with the device state. ValidatorOnCassetteFull is the only one
        /// that marshals to the UI thread through Run.OnUiThread; the rest set controls directly.
        /// While the device initializes, the Encash tab's enabled state is recalculated.
        /// </summary>
        private void ValidatorOnInitializing(object sender, EventArgs e)
        {
            ValidatorStateText = "Ініціалізація пристрою";
            ButtonTestBillValidator.IsEnabled = false;
            ButtonReInitBillValidator.IsEnabled = false;
            EncashTabItem.IsEnabled = GetEnableButtonEncash();
        }

        private void ValidatorOnIdling(object sender, EventArgs e)
        {
            ValidatorStateText = "Очікування купюри";
            ButtonTestBillValidator.IsEnabled = true;
            ButtonReInitBillValidator.IsEnabled = true;
            // When the device is idling the Test button becomes "finish".
            // ButtonTestBillValidatorClick then disables the validator, because it acts on
            // CurrentState.
            ButtonTestBillValidator.Content = "Завершити";
        }

        private void ValidatorOnAcceptingBill(object sender, EventArgs e)
        {
            ValidatorStateText = "Купюра прийнята та перевіряється";
            ButtonTestBillValidator.IsEnabled = false;
            ButtonReInitBillValidator.IsEnabled = false;
            ButtonStackBillValidator.IsEnabled = false;
        }

        private void ValidatorOnEscrowBill(object sender, EscrowBillEventArgs e)
        {
            ValidatorStateText = string.Format("Купюра номіналом {0} пройшла перевірку", e.Denomination);
            ButtonTestBillValidator.IsEnabled = true;
            ButtonReInitBillValidator.IsEnabled = false;
            // With a bill held in escrow the Test button becomes "return". The Stack button offers
            // to stack the bill instead.
            ButtonTestBillValidator.Content = "Повернути";
            ButtonStackBillValidator.IsEnabled = true;
        }

        private void ValidatorOnReturningBill(object sender, EventArgs e)
        {
            ValidatorStateText = "Купюра буде повернена";
            ButtonTestBillValidator.IsEnabled = false;
            ButtonReInitBillValidator.IsEnabled = false;
            ButtonStackBillValidator.IsEnabled = false;
        }

        private void ValidatorOnRejectingBill(object sender, RejectingBillEventArgs e)
        {
            // The reject code is shown as two hex digits, followed by the validator's own
            // description. For example, a code with value 28 is shown as 0x1C.
            ValidatorStateText = $"Купюра повертається. Код помилки: 0x{Convert.ToByte(e.ValidatorRejectCode):X2} ({validator.GetRejectCodeDescr(e.ValidatorRejectCode)})";
            ButtonTestBillValidator.IsEnabled = false;
            ButtonReInitBillValidator.IsEnabled = false;
            ButtonStackBillValidator.IsEnabled = false;
        }

        private void ValidatorOnBillReturned(object sender, EventArgs e)
        {
            ValidatorStateText = "Купюра повернена";
            ButtonTestBillValidator.IsEnabled = true;
            ButtonReInitBillValidator.IsEnabled = true;
            ButtonStackBillValidator.IsEnabled = false;
        }

        private void ValidatorOnHoldingBill(object sender, EventArgs e)
        {
            ValidatorStateText = "Купюра затримана на 10 секунд";
            ButtonTestBillValidator.IsEnabled = false;
            ButtonReInitBillValidator.IsEnabled = false;
        }

        private void ValidatorOnCheated(object sender, EventArgs e)
        {
            ValidatorStateText = "Спроба шахрайства";
            ButtonTestBillValidator.IsEnabled = false;
            ButtonReInitBillValidator.IsEnabled = false;
        }

        /// <summary>
        /// For a payout validator whose payments receiver is in AutoCollecting, Disabled marks the
        /// end of a bill move. ValidatorOnSmartEmptied is then called with null arguments (it does
        /// not read them), and the moved totals are logged before the idle state is shown.
        /// </summary>
        private void ValidatorOnDisabled(object sender, EventArgs e)
        {
            if (validator?.IsPayout == true && ModuleContext.PaymentsReceiver.State == PrState.AutoCollecting)
            {
                ValidatorOnSmartEmptied(sender, null);
                LogCashboxPayoutOperationData();
            }

            ValidatorStateText = "Робочий (ОК)";
            ButtonTestBillValidator.IsEnabled = true;
            ButtonReInitBillValidator.IsEnabled = true;
            ButtonTestBillValidator.Content = "Тест";
        }

        private void ValidatorOnPause(object sender, EventArgs e)
        {
            ValidatorStateText = "Пауза в работі";
            ButtonTestBillValidator.IsEnabled = false;
            ButtonReInitBillValidator.IsEnabled = true;
        }

        private void ValidatorOnFailure(object sender, FailureEventArgs e)
        {
            // Shown in the same hex form as reject codes, with the validator's failure
            // description.
            ValidatorStateText = $"Помилка пристрою. Код помилки: 0x{Convert.ToByte(e.ValidatorFailureCode):X2} ({validator.GetFailureCodeDescr(e.ValidatorFailureCode)})";
            ButtonTestBillValidator.IsEnabled = false;
            ButtonReInitBillValidator.IsEnabled = true;
        }

        /// <summary>
        /// Clears the stacker hint and recalculates whether the Encash tab may be used now that the
        /// stacker is out.
        /// </summary>
        private void ValidatorOnCassetteRemoved(object sender, EventArgs e)
        {
            ValidatorStateText = "Стекер знятий";
            ShowStackerMessage("");
            ButtonTestBillValidator.IsEnabled = false;
            ButtonReInitBillValidator.IsEnabled = false;
            EncashTabItem.IsEnabled = GetEnableButtonEncash();
        }

        private void ValidatorOnCassetteFull(object sender, EventArgs e)
        {
            Run.OnUiThread(this, () =>
            {
                ValidatorStateText = "Стекер заповнений";
                ButtonTestBillValidator.IsEnabled = false;
                ButtonReInitBillValidator.IsEnabled = false;
            });
        }

        private void ValidatorOnBusy(object sender, BusyEventArgs e)
        {
            ValidatorStateText = $"Пристрій заблоковано на {e.MilliSec} секунд";
            ButtonTestBillValidator.IsEnabled = false;
            ButtonReInitBillValidator.IsEnabled = true;
        }

        private void ValidatorOnBillJammed(object sender, BillJammedEventArgs e)
        {
            // When both flags are set, the stacker text wins, because it is assigned second.
            if (e.InValidator)
            {
                ValidatorStateText = "Купюра зажована в механізмі купюроприймача";
            }

            if (e.InCassette)
            {
                ValidatorStateText = "Купюра зажована в стекері";
            }

            ButtonTestBillValidator.IsEnabled = false;
            ButtonReInitBillValidator.IsEnabled = true;
        }

        /// <summary>
        /// One button cycles the validator test: Disabled enables bill accepting, shows the Stack
        /// button and turns bills routing off; EscrowPosition returns the held bill; Idling
        /// disables the device, hides Stack and turns routing back on. Any other state, or a closed
        /// validator, leaves the click without effect.
        /// </summary>
        private void ButtonTestBillValidatorClick(object sender, RoutedEventArgs e)
        {
            if (validator?.IsOpen == true)
            {
                switch (validator.CurrentState)
                {
                    case ValidatorState.Disabled:
                        try
                        {
                            validator.Enable(true);
                            ButtonStackBillValidator.Visibility = Visibility.Visible;
                            PaymentsReceiver.DisableBillsRouting();
                        }
                        catch (Exception exception)
                        {
                            Logger.Error(exception.Message);
                        }

                        break;
                    case ValidatorState.EscrowPosition:
                        try
                        {
                            validator.ReturnBill();
                        }
                        catch (Exception exception)
                        {
                            Logger.Error(exception.Message);
                        }

                        break;
                    case ValidatorState.Idling:
                        try
                        {
                            validator.Disable();
                            ButtonStackBillValidator.Visibility = Visibility.Hidden;
                            PaymentsReceiver.SetBillsRouting();
                        }
                        catch (Exception exception)
                        {
                            Logger.Error(exception.Message);
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// The bill is held with no time limit before the dialog appears, so it stays in escrow
        /// while the user decides. Confirming stacks it. The second and third callbacks both return
        /// the bill and close the dialog.
        /// </summary>
        private void ButtonStackBillValidator_Click(object sender, RoutedEventArgs e)
        {
            ModuleContext.PaymentsReceiver.HoldBillInfinite();
            UIDispatcher.ShowDialogWindowMessageBox("Бажаєте вкласти банкноту в стекер?",
                                                    7,
                                                    true,
                                                    true,
                                                    () =>
                                                    {
                                                        Logger.Info("Вкладаємо банкноту з сервісного меню.");
                                                        try
                                                        {
                                                            validator.StackBill();
                                                        }
                                                        catch (Exception exception)
                                                        {
                                                            Logger.Error(exception.Message);
                                                        }

                                                        ButtonStackBillValidator.IsEnabled = false;
                                                        UIDispatcher.CloseDialogWindow();
                                                    },
                                                    () =>
                                                    {
                                                        Logger.Info("Користувач Відмінив вкладання банкноти в стекер, банкнота буде повернтуа.");
                                                        validator.ReturnBill();
                                                        UIDispatcher.CloseDialogWindow();
                                                    },
                                                    () =>
                                                    {
                                                        Logger.Info("Користувач не підтвердив вкладання банкноти в стекер, банкнота буде повернтуа.");
                                                        validator.ReturnBill();
                                                        UIDispatcher.CloseDialogWindow();
                                                    },
                                                    true);
        }

        /// <summary>
        /// With no validator or an uninitialized one, it searches all validator types. Otherwise it
        /// closes the current device, waits a second and searches again. It then raises a synthetic
        /// SelectionChanged, so the Main tab labels and event subscriptions are rebuilt for the
        /// current device when that tab is selected.
        /// </summary>
        private void ButtonFindBillValidatorClick(object sender, RoutedEventArgs e)
        {
            if (validator == null || validator.CurrentState == ValidatorState.UnInitState)
            {
                Logger.Info("Купюпроприемник не найден, начинаем поиск...");
                ModuleContext.PaymentsReceiver.InitializeValidator(Validators.All, "-1");
            }
            else
            {
                Logger.Info("Купюпроприемник уже используется, тушим его...");
                try
                {
                    validator.Close();
                    Thread.Sleep(1000);
                }
                catch (Exception ex)
                {
                    Logger.Info("Что-то пошло не так...", ex);
                }

                ModuleContext.PaymentsReceiver.InitializeValidator(Validators.All, "-1");
            }

            TabControl_SelectionChanged(TabControl, new SelectionChangedEventArgs(e.RoutedEvent, new List<object>(), new List<object>()) { Source = TabControl });
        }

        /// <summary>
        /// After unlocking, the port is closed and reopened. Any failure in the sequence is logged
        /// and stops the remaining steps.
        /// </summary>
        private void UnlockValidator_Click(object sender, RoutedEventArgs e)
        {
            if (validator != null)
            {
                try
                {
                    validator.UnlockValidator();
                    Logger.Info("Валідатор розблоковано.");
                    validator.Close();
                    validator.Open();
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
            }
        }

        /// <summary>
        /// Settings from the form are saved before the search starts. The search manager is
        /// disposed when the method ends. An already initialized reader returns early without a new
        /// search.
        /// </summary>
        private void ButtonFindNfcReaderClick(object sender, RoutedEventArgs e)
        {
            SaveSetting();

            using (var manager = DependencyManager.Resolve<IDeviceSearchManager<INfcReader>>())
            {
                if (manager.Device.IsInitialized)
                {
                    return;
                }

                Logger.Info("NFC Reader не найден, начинаем поиск...");
                if (manager.Search())
                {
                    UpdateNfcReaderControls();
                }
            }
        }

        /// <summary>
        /// Removing the card clears the read result.
        /// </summary>
        protected override void DeviceOnCardRemoved(object sender, EventArgs e)
        {
            NfcReaderReadValueText = string.Empty;
        }

        /// <summary>
        /// Runs a POS settlement and shows either success or the error message the manager
        /// returned.
        /// </summary>
        private void ButtonSettlementPOSClick(object sender, RoutedEventArgs e)
        {
            using (var settlementManager = DependencyManager.Resolve<IPosSettlementManager>())
            {
                var result = settlementManager.Settlement();
                PosStateText = result.Result
                    ? "Звірка пройшла успішно"
                    : "Помилка: " + result.ErrorMessage;
            }
        }

        /// <summary>
        /// After sending the firmware update command, the POS controls are refreshed on the thread
        /// pool.
        /// </summary>
        private void ButtonUpdateFirmwarePOS_Click(object sender, RoutedEventArgs e)
        {
            using (var paymentManager = DependencyManager.Resolve<IPosPaymentManager>())
            {
                PosStateText = paymentManager.UpdateFirmware() ? "POS Ok" : "POS команда не надіслана";
                UpdatePosControls();
            }
        }

        /// <summary>
        /// On a successful read it shows the card issuer and number; otherwise it shows the result
        /// description.
        /// </summary>
        protected override void CardReaderOnCardInserted(object sender, CommandResult<CardData> e)
        {
            NfcReaderReadValueText = e.Result == OperationResult.Ok
                ? "Reader Ok. " + e.Value.Issuer + " " + e.Value.Number
                : "Reader Ok. " + e.Description;
        }

        /// <summary>
        /// Settings are saved first. The POS controls are refreshed only when the search reports
        /// success.
        /// </summary>
        private void ButtonFindPosClick(object sender, RoutedEventArgs e)
        {
            SaveSetting();
            using (var manager = DependencyManager.Resolve<IDeviceSearchManager<IPosTerminal>>())
            {
                Logger.Info("POS начинаем поиск...");

                if (manager.Search())
                {
                    UpdatePosControls();
                }
            }
        }

        /// <summary>
        /// A connection check through the payment manager; it does not change any button states.
        /// </summary>
        private void ButtonTestPosClick(object sender, RoutedEventArgs e)
        {
            // Тестировать соединение платежным методом
            using (var paymentManager = DependencyManager.Resolve<IPosPaymentManager>())
            {
                PosStateText = paymentManager.CheckConnection() ? "POS Тест ОК" : "POS тест не пройден";
            }
        }

        /// <summary>
        /// Activation and deactivation both save settings first and refresh the POS controls before
        /// showing the result.
        /// </summary>
        private void PosActivate(object sender, RoutedEventArgs e)
        {
            SaveSetting();
            using (var manager = DependencyManager.Resolve<IPosPaymentManager>())
            {
                var res = manager.Activate();
                UpdatePosControls();
                PosStateText = res ? "Активація POS виконана" : "Виникла помилка. Детальніше див. логи";
            }
        }

        private void PosDeactivate(object sender, RoutedEventArgs e)
        {
            SaveSetting();
            using (var manager = DependencyManager.Resolve<IPosPaymentManager>())
            {
                var res = manager.Deactivate();
                UpdatePosControls();
                PosStateText = res ? "Деактивація POS виконана" : "Виникла помилка. Детальніше див. логи";
            }
        }

        /// <summary>
        /// Settings are saved before the search, and the coin acceptor controls are refreshed only
        /// when a device was found.
        /// </summary>
        private void ButtonFindCoinAcceptorClick(object sender, RoutedEventArgs e)
        {
            SaveSetting();

            Logger.Info("POS начинаем поиск...");

            using (var manager = DependencyManager.Resolve<IDeviceSearchManager<ICoinAcceptor>>())
            {
                if (manager.Search())
                {
                    UpdateCoinAcceptorControls();
                }
            }
        }

        /// <summary>
        /// Start and Stop flip each other's enabled state around EnableReceive and DisableReceive.
        /// Both do nothing when the device is not initialized.
        /// </summary>
        private void ButtonTestStartCoinAcceptorClick(object sender, RoutedEventArgs e)
        {
            using (var deviceSearch = DependencyManager.Resolve<IDeviceSearchManager<ICoinAcceptor>>())
            {
                if (!deviceSearch.Device.IsInitialized)
                {
                    return;
                }

                ButtonTestStartCoinAcceptor.IsEnabled = false;
                ButtonTestStopCoinAcceptor.IsEnabled = true;

                deviceSearch.Device.EnableReceive();
            }
        }

        private void ButtonTestStopCoinAcceptorClick(object sender, RoutedEventArgs e)
        {
            using (var deviceSearch = DependencyManager.Resolve<IDeviceSearchManager<ICoinAcceptor>>())
            {
                if (!deviceSearch.Device.IsInitialized)
                {
                    return;
                }

                ButtonTestStartCoinAcceptor.IsEnabled = true;
                ButtonTestStopCoinAcceptor.IsEnabled = false;

                deviceSearch.Device.DisableReceive();
            }
        }

        /// <summary>
        /// Errors and accepted coins both overwrite the model text, which is the label the coin
        /// test uses for its output.
        /// </summary>
        private void DeviceOnErrorMessageAccepted(object sender, CoinAcceptorErrorEventArgs e)
        {
            CoinAcceptorModel = string.Format("Accepted: ERROR. type = {0} desc = {1}", e.Error, e.ErrorMessage);
        }

        private void DeviceOnCoinAccepted(object sender, CoinAcceptorCoinEventArgs e)
        {
            CoinAcceptorModel = string.Format("Accepted: OK. name = {0} value = {1} code = {2}", e.CoinName, e.CoinValue, e.CoinCode);
        }

        /// <summary>
        /// Entry point of the Encash button. A payout validator with a real cassette to encash (the
        /// same three conditions as DoEncashment) first needs the cassette present. A
        /// CassetteRemoved state refuses at once. Otherwise the user must confirm that the cassette
        /// is installed, and only the confirm callback goes on. All other cases go straight to
        /// ButtonEncashClickInternal.
        /// </summary>
        private void ButtonEncashClick(object sender, RoutedEventArgs e)
        {
            if (validator?.IsPayout == true)
            {
                int billsInCassette = PaymentContext.GetCassetteBillsInfo(currentCassetteId).Count;
                var lastRemovedEncashmentTime = PaymentContext.GetCassetteRemovedTime(currentCassetteId);
                if (currentCassetteId != 0 && billsInCassette > 0 && !lastRemovedEncashmentTime.HasValue)
                {
                    // Name and login of the collector, used in the log lines written by the dialog
                    // callbacks.
                    string encName = ServiceMenuContext.Instance?.UserName + " (" + ServiceMenuContext.Instance?.UserLogin + ")";

                    if (validator.CurrentState == ValidatorState.CassetteRemoved)
                    {
                        UIDispatcher.ShowInfoMessageBox("Повна інкасація неможлива!\nПричина: касета не встановлена!",
                                                              BanknoteMoveIntervalMinutes,
                                                              true);
                        return;
                    }

                    UIDispatcher.ShowDialogWindowMessageBox("Для проведення повної інкассації кассета повинна бути вставлена.\nКасета встановлена?",
                                                      BanknoteMoveIntervalMinutes,
                                                      true,
                                                      true,
                                                      () =>
                                                      {
                                                          Logger.Info($"Інкасатор {encName} підтвердив, що касета встановлена. Інкасація буде проведена.");
                                                          ButtonEncashClickInternal(sender, e);
                                                          UIDispatcher.CloseDialogWindow();
                                                      },
                                                      () =>
                                                      {
                                                          Logger.Info($"Інкасатор {encName} вказав, що касета НЕ встановлена. Інкасація НЕ буде проведена.");
                                                          UIDispatcher.CloseDialogWindow();
                                                      },
                                                      () =>
                                                      {
                                                          Logger.Info($"Інкасатор {encName} НЕ вказав чи касета вставовлена. Інкасація НЕ буде проведена");
                                                          UIDispatcher.CloseDialogWindow();
                                                      },
                                                      false);
                    return;
                }
            }
            ButtonEncashClickInternal(sender, e);
        }

        /// <summary>
        /// Runs the whole encashment on a background thread. stackNotEmpty stays true unless a bill
        /// move started successfully. In that case finally leaves the tabs disabled and the waiter
        /// running, and ValidatorOnSmartEmptied later restarts the encashment, whose own finally
        /// restores them. In every other path, including early return and exceptions, finally
        /// restores the UI here.
        /// </summary>
        private void ButtonEncashClickInternal(object sender, RoutedEventArgs e)
        {
            Run.OnBackgroundThread(() =>
            {
                //первым делом перезапускаем таймер
                UIDispatcher.StartTimer(300); //добавил немного к таймеру, таким образом чтобы ошибка валидатора( "Кассета внимание" ) точно вылезла при неуспешной иньекции купюр

                bool stackNotEmpty = true;
                try
                {
                    DisableTabItems();
                    RunEncashWaiter();
                    // After a partial encashment, a new cassette is installed first and the
                    // pending encashed cassette record is sent. An empty set passed to
                    // GetItemToSend means no cassette is excluded. currentCassetteId then moves to
                    // the new open cassette, so the check below counts its bills.
                    if (_partialEncashmentWasCarriedOut)
                    {
                        ModuleContext.PaymentsReceiver.TryInstallNewCassette();
                        var cassetteToEncashment = _encashmentSender.GetItemToSend(new HashSet<long>());
                        if (cassetteToEncashment != null)
                        {
                            using (var service = ConnectionManager.PaymentsService)
                            {
                                _encashmentSender.SendItem(cassetteToEncashment, service);
                            }
                        }
                        _partialEncashmentWasCarriedOut = false;
                        currentCassetteId = PaymentContext.LastOpenCassetteId;
                    }
                    // Same three conditions as DoEncashment, but inverted. A zero id, an empty
                    // cassette or a cassette already removed leads only to printing the check.
                    int billsInCassette = PaymentContext.GetCassetteBillsInfo(currentCassetteId).Count;
                    var lastRemovedEncashmentTime = PaymentContext.GetCassetteRemovedTime(currentCassetteId);
                    if (currentCassetteId == 0 || billsInCassette == 0 || lastRemovedEncashmentTime.HasValue) // id = 0 пересъем или печать чека,  billsInCassette = 0 четкое знание что купюр в кассете нет, lastRemovedEncashmentTime - повторная инкасация
                                                                                                              //если не получилось проинкасировать(вытащить купюры), печатаем чек инкасации,соответсвующим образом, и больше ничего не делаем
                    {
                        var check = ModuleContext.EncashmentManager.PrintEncashCheck(ServiceMenuContext.Instance.UserID, ServiceMenuContext.Instance.UserName, ServiceMenuContext.Instance.UserLogin, currentCassetteId);
                        Run.BeginInvokeOnUiThread(Dispatcher,
                                                  () =>
                                                  {
                                                      if (check)
                                                      {
                                                          EncashmentStatus.Text = "Чек роздрукований";
                                                          EncashmentStatus.Foreground = Brushes.Green;
                                                      }
                                                      else
                                                      {
                                                          EncashmentStatus.Text = "Чек не роздрукований (див. логи для детальної інформації)";
                                                          EncashmentStatus.Foreground = Brushes.OrangeRed;
                                                      }
                                                  });
                        return;
                    }

                    // Bills are moved from the payout module to the stacker only for a payout
                    // validator, and only after the 30-minute wait since the last move.
                    if (validator?.IsPayout == true && BanknoteMoveAllowed) //для покупюрника выполняем вынимание купюр из модуля выдачи в стекер
                    {
                        //Не можемо провести інкасацію(вивантаження банкнот) поки стекер заповнений.
                        if (validator.CurrentState != ValidatorState.CassetteFull)
                        {
                            Logger.Info("Проведення повної інкасації");

                            ShowStackerMessage("НЕ ЗНІМАЙТЕ СТЕКЕР ЙДЕ ВИВАНТАЖЕННЯ КУПЮР", true);
                            // The receiver moves bills in AutoCollecting state, which
                            // ValidatorOnDisabled checks. A non-empty error means the move did not
                            // start: the UI is restored and the error pop-up is shown.
                            var result = PaymentsReceiver.MoveAllBillsFromPayoutToStacker(out var error, PrState.AutoCollecting);
                            if (!string.IsNullOrEmpty(error))
                            {
                                Run.InvokeOnUiThread(Dispatcher, () =>
                                {
                                    EnableTabItems();
                                    StopEncashWaiter();
                                    EncashmentStatus.Text = error;
                                });
                                Logger.Info("Відображення вікна про помилку купюроприймача. (неможливло згрузити банкноти)");
                                UIDispatcher.ShowInfoMessageBox(2993, BanknoteMoveIntervalMinutes);
                            }
                            else
                            {
                                // The flag is set so that the SmartEmptied event that ends the
                                // move is allowed to start the encashment. The page timeout is
                                // stretched to 160 and the screensaver timer is stopped while
                                // bills move.
                                SetInProcessOfMovingBills(true);
                                UIDispatcher.ShowBillsMoveInProgressPopUp(300);
                                SetTimeout(60 + 100);
                                UIDispatcher.StopTimer(); //потому как начали согрузку купюр с выдающего модуля
                            }

                            stackNotEmpty = !result;
                            return;
                        }
                        else
                        {
                            // A full stacker blocks the move. Execution falls through to
                            // PartialEncashmentButton_Click(null, null), which runs synchronously
                            // on this background thread with isPartialEncashment false.
                            Logger.Info(string.Format("Не можливо провести повну інксацію {0}", validator?.CurrentState));
                            Logger.Info("Буде проведена часткова інкасація.");
                        }
                    }

                    //если нельзя вынуть купюры из кассеты и опустошить выдающий модуль, проводим частичную инкассацию
                    PartialEncashmentButton_Click(null, null);
                }
                catch (Exception exception)
                {
                    Logger.Error(exception.Message, exception);
                }
                finally
                {
                    if (stackNotEmpty)
                    {
                        EnableTabItems();
                        StopEncashWaiter();
                    }
                }
            });
        }

        /// <summary>
        /// Runs on the UI thread and blocks until it finishes. It records only tabs that are
        /// enabled and not selected, so the current tab stays usable. A second call while
        /// _disabledTabItems is set does nothing, which keeps the first recorded list.
        /// </summary>
        private void DisableTabItems()
        {
            if (_disabledTabItems == null)
            {
                Run.InvokeOnUiThread(Dispatcher, () =>
                {
                    EncashmentButton.IsEnabled = false;
                    _disabledTabItems = TabControl.Items.OfType<TabItem>()?.Where(x => x.IsEnabled && !x.IsSelected).ToList();
                    _disabledTabItems?.Foreach(x => x.IsEnabled = false);
                });
            }
        }

        /// <summary>
        /// Re-enables the Encash button and the recorded tabs, then forgets the list so the next
        /// DisableTabItems records afresh.
        /// </summary>
        private void EnableTabItems()
        {
            Run.InvokeOnUiThread(Dispatcher, () =>
            {
                EncashmentButton.IsEnabled = true;
                _disabledTabItems?.Foreach(x => x.IsEnabled = true);
                _disabledTabItems = null;
            });
        }

        /// <summary>
        /// The sender decides how the encashment runs. A Button whose Tag parses as "True" runs a
        /// partial encashment on a background thread. A bool true from ValidatorOnSmartEmptied runs
        /// a full one on a background thread. A null sender from ButtonEncashClickInternal runs a
        /// full one on the calling thread. If a run is already in progress (the gate is not
        /// signaled) the call returns at once.
        /// </summary>
        private void PartialEncashmentButton_Click(object sender, RoutedEventArgs e)
        {
            if (!_partialEncashProcessEvent.WaitOne(0))
            {
                return;
            }
            _partialEncashProcessEvent.Reset();
            UIDispatcher.ShowCloseCasseteInProgressPopUp(180);
            // Marshalled because the method is also called from background threads.
            Run.OnUiThread(Dispatcher, () =>
            {
                PartialEncashmentButton.IsEnabled = false;
            });

            // TryParse leaves false when the sender is not a Button, which happens with the bool
            // and null senders.
            bool isPartialEncashment;
            bool.TryParse((sender as Button)?.Tag.ToString(), out isPartialEncashment);
            // часткова інкасація може бути запущена з повного інкасування, тоді першим параметром sender приходить bool
            if (isPartialEncashment || (sender as bool?).GetValueOrDefault())
            {
                // Background path. Tabs are locked for the run, and finally restores them, stops
                // the waiter and reopens the gate even when the encashment throws.
                Run.OnBackgroundThread(() =>
                {
                    try
                    {
                        DisableTabItems();
                        PartialEncashmentButton_ClickInternal(sender, e, isPartialEncashment);
                    }
                    finally
                    {
                        EnableTabItems();
                        StopEncashWaiter();
                        _partialEncashProcessEvent.Set();
                    }
                });
                return;
            }

            // Synchronous path for a null sender. Here only the gate is reopened, because
            // ButtonEncashClickInternal's finally restores the UI.
            try
            {
                PartialEncashmentButton_ClickInternal(sender, e, isPartialEncashment);
            }
            finally
            {
                _partialEncashProcessEvent.Set();
            }
        }

        /// <summary>
        /// When SyncTimeOnEncashment is on and this page has not synced yet, it starts the sync
        /// worker and returns before any encashment. DoEncashment then runs from
        /// TimeSynchronizerThreadOnRunWorkerCompleted with the mode passed as the worker argument.
        /// In every other case DoEncashment runs here directly.
        /// </summary>
        private void PartialEncashmentButton_ClickInternal(object sender, RoutedEventArgs e, bool isPartialEncashment)
        {
            if (ModuleContext.Settings.SyncTimeOnEncashment)
            {
                if (!timeIsSynchronized)
                {
                    Logger.InfoFormat("Необходима синхронизация времени перед проведением инкасации...");
                    timeSynchronizerThread = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
                    timeSynchronizerThread.DoWork += TimeSynchronizerThreadOnDoWork;
                    timeSynchronizerThread.ProgressChanged += TimeSynchronizerThreadOnProgressChanged;
                    timeSynchronizerThread.RunWorkerCompleted += TimeSynchronizerThreadOnRunWorkerCompleted;
                    timeSynchronizerThread.RunWorkerAsync(isPartialEncashment);
                    UIDispatcher.ShowMessage("UnavaibleMessage", "Подождите, выполняется синхронизация времени с сервером...", 10);
                    return;
                }

                DoEncashment(isPartialEncashment);
                return;
            }

            DoEncashment(isPartialEncashment);
        }

        /// <summary>
        /// The Encash tab may be used by a system user with an open validator when the last open
        /// cassette holds bills, or once an encashment has started on this page. The local variable
        /// reads LastOpenCassetteId afresh instead of using the currentCassetteId field.
        /// </summary>
        private bool GetEnableButtonEncash()
        {
            bool enableButtonEncash = false;
            if (ServiceMenuContext.Instance.IsSystemUser && validator?.IsOpen == true)
            {
                long currentCassetteId = PaymentContext.LastOpenCassetteId;
                enableButtonEncash = PaymentContext.GetCassetteBillsInfo(currentCassetteId).Any();
                var description = enableButtonEncash ? "непосредственная инкассация" : "отсутствие купюр в стекере";
                Logger.InfoFormat("Инкассация {0}может быть произведена. Причина: {1}", enableButtonEncash ? string.Empty : "не ", description);
            }
            return enableButtonEncash || _isEncashed;  // Чтобы кнопка отрисовывалась надо вызывать Enable = true
        }

        /// <summary>
        /// Reopens the validator. Errors are logged, and a null validator ends up in the same
        /// catch.
        /// </summary>
        private void ValidatorReinitialize(object sender, RoutedEventArgs e)
        {
            try
            {
                validator.Close();
                validator.Open();
            }
            catch (Exception exception)
            {
                Logger.Error(exception.Message);
            }
        }

        /// <summary>
        /// SelectionChanged bubbles up from every Selector inside the tabs, such as ComboBoxes and
        /// ListBoxes. Only events whose Source is a TabControl are handled, and each tab refreshes
        /// its own data when it is selected.
        /// </summary>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var tabControl = e.Source as TabControl;
            if (tabControl == null)
            {
                return;
            }

            var tabItem = tabControl.SelectedValue as TabItem;
            if (tabItem == MainTabItem)
            {
                if (validator != null)
                {
                    // Replays the current validator state through the matching handler, because
                    // events raised while another tab was shown are not replayed.
                    switch (validator.CurrentState)
                    {
                        case ValidatorState.Disabled:
                            ValidatorOnDisabled(this, EventArgs.Empty);
                            break;
                        case ValidatorState.CassetteRemoved:
                            ValidatorOnCassetteRemoved(this, EventArgs.Empty);
                            break;
                        case ValidatorState.CassetteFull:
                            ValidatorOnCassetteFull(this, EventArgs.Empty);
                            break;
                    }

                    // Each handler is removed before it is added, so selecting the tab many times,
                    // or again after a validator search, leaves exactly one subscription per
                    // event. OnPageUnloaded removes the same set.
                    validator.AcceptingBill -= ValidatorOnAcceptingBill;
                    validator.AcceptingBill += ValidatorOnAcceptingBill;
                    validator.BillJammed -= ValidatorOnBillJammed;
                    validator.BillJammed += ValidatorOnBillJammed;
                    validator.BillReturned -= ValidatorOnBillReturned;
                    validator.BillReturned += ValidatorOnBillReturned;
                    validator.Busy -= ValidatorOnBusy;
                    validator.Busy += ValidatorOnBusy;
                    validator.CassetteFull -= ValidatorOnCassetteFull;
                    validator.CassetteFull += ValidatorOnCassetteFull;
                    validator.CassetteRemoved -= ValidatorOnCassetteRemoved;
                    validator.CassetteRemoved += ValidatorOnCassetteRemoved;
                    validator.Cheated -= ValidatorOnCheated;
                    validator.Cheated += ValidatorOnCheated;
                    validator.Disabled -= ValidatorOnDisabled;
                    validator.Disabled += ValidatorOnDisabled;
                    validator.EscrowBill -= ValidatorOnEscrowBill;
                    validator.EscrowBill += ValidatorOnEscrowBill;
                    validator.Failure -= ValidatorOnFailure;
                    validator.Failure += ValidatorOnFailure;
                    validator.HoldingBill -= ValidatorOnHoldingBill;
                    validator.HoldingBill += ValidatorOnHoldingBill;
                    validator.Idling -= ValidatorOnIdling;
                    validator.Idling += ValidatorOnIdling;
                    validator.Initializing -= ValidatorOnInitializing;
                    validator.Initializing += ValidatorOnInitializing;
                    validator.Pause -= ValidatorOnPause;
                    validator.Pause += ValidatorOnPause;
                    validator.RejectingBill -= ValidatorOnRejectingBill;
                    validator.RejectingBill += ValidatorOnRejectingBill;
                    validator.ReturningBill -= ValidatorOnReturningBill;
                    validator.ReturningBill += ValidatorOnReturningBill;
                    validator.SmartEmptied -= ValidatorOnSmartEmptied;
                    validator.SmartEmptied += ValidatorOnSmartEmptied;
                    validator.SmartEmptying -= ValidatorOnSmartEmptying;
                    validator.SmartEmptying += ValidatorOnSmartEmptying;
                    validator.BillTransferedToStacker -= OnBillTransferedToStacker;
                    validator.BillTransferedToStacker += OnBillTransferedToStacker;
                    validator.ErrorDuringPayout -= OnErrorDuringPayout;
                    validator.ErrorDuringPayout += OnErrorDuringPayout;
                    validator.HopperJammed -= ValidatorHopperJammed;
                    validator.HopperJammed += ValidatorHopperJammed;
                    validator.VlaidatorBlocked -= VlaidatorBlocked;
                    validator.VlaidatorBlocked += VlaidatorBlocked;


                    ValidatorModelText = validator.DispalayInfo;
                    LabelValidatorModel.Foreground = LabelValidatorState.Foreground = Brushes.Black;

                    NotifyPropertyChanged(nameof(IsValidatorBlocked));
                }
                else
                {
                    LabelValidatorModel.Foreground = LabelValidatorState.Foreground = Brushes.IndianRed;
                    ValidatorModelText = "Невідомо";
                }

                // Stores whether exactly one screen is present in the UI settings.
                ModuleContext.SettingsManager.Settings.UISettings.OnlyOneMonitor = Utilities.Screen.ScreensCount == 1;

                // The last maintenance date loads in the background. The first callback shows a
                // provisional date marked as updating, and the second shows the final date or a
                // failure text. Both write through the UI thread.
                Run.OnBackgroundThread(() => TODataProvider.LoadLastToDate(date =>
                                                                                                 {
                                                                                                     Run.OnUiThread(this, () =>
                                                                                                         LastTo.Text = date != null
                                                                                                                      ? $"{date:dd.MM.yyyy HH:mm} (Оновлення...)"
                                                                                                                     : "Оновлення...");
                                                                                                 },
                                                                                                 date =>
                                                                                                 {
                                                                                                     Run.OnUiThread(this, () =>
                                                                                                         LastTo.Text = date != null
                                                                                                                     ? $"{date:dd.MM.yyyy HH:mm}"
                                                                                                                     : "Не вдалося завантажити");
                                                                                                 }));

                // A ClickOnce network deployment reports its deployment version. Otherwise the
                // entry assembly version is shown.
                if (ApplicationDeployment.IsNetworkDeployed)
                {
                    var applicationDeployment = ApplicationDeployment.CurrentDeployment;

                    SoftwareVersion.Text = applicationDeployment.CurrentVersion.ToString();
                }
                else
                {
                    SoftwareVersion.Text = Assembly.GetEntryAssembly().GetName().Version.ToString();
                }

                var terminalId = Garvifen.Terminal.Modules.Certificates.GetTerminalID(null);
                // A terminal id of zero or less leaves the field unset and colors it red.
                if (terminalId > 0)
                {
                    TerminalID.Text = terminalId.ToString(CultureInfo.InvariantCulture);
                }
                else
                {
                    TerminalID.Foreground = Brushes.IndianRed;
                }

                // A failing kiosk property read is logged and leaves the address field unchanged.
                try
                {
                    string value = DBContext.KioskData.GetKioskProperty(KioskPropertyKeys.Address);

                    if (!string.IsNullOrEmpty(value))
                    {
                        TerminalAddress.Text = value;
                    }
                }
                catch (Exception exception)
                {
                    Logger.Error(exception.Message);
                }
            }
            else if (tabItem == LogsTabItem)
            {
                // Starts the one-second tail and reads at once, so the list fills without waiting
                // for the first tick.
                timer.Start();
                Read();
                UpdateItemSource();
            }
            else if (tabItem == CertificateTabItem)
            {
                var cert = Garvifen.Terminal.Modules.Certificates.GetTerminalCertificate();
                ViewCertificate(cert);
            }
            else if (tabItem == EncashTabItem)
            {
                // Fills the Encash tab header, refreshes the encashment mode and buttons, and
                // loads the collector's email address and auto-send choice from the session
                // context.
                if (ApplicationDeployment.IsNetworkDeployed)
                {
                    var applicationDeployment = ApplicationDeployment.CurrentDeployment;
                    EncashSoftwareVersion.Text = applicationDeployment.CurrentVersion.ToString();
                }
                else
                    EncashSoftwareVersion.Text = Assembly.GetEntryAssembly().GetName().Version.ToString();

                var terminalId = Garvifen.Terminal.Modules.Certificates.TerminalID;
                if (terminalId > 0)
                {
                    EncashTerminalID.Text = terminalId.ToString(CultureInfo.InvariantCulture);
                }
                else
                {
                    EncashTerminalID.Foreground = Brushes.IndianRed;
                }

                try
                {
                    string value = DBContext.KioskData.GetKioskProperty(KioskPropertyKeys.Address);

                    if (!string.IsNullOrEmpty(value))
                    {
                        EncashTerminalAddress.Text = value;
                    }
                }
                catch (Exception exception)
                {
                    Logger.Error(exception.Message);
                }
                UpdateEncashmentType();
                EMailBox.Text = ServiceMenuContext.Instance.UserEmail;
                EmailAutoSend.IsChecked = ServiceMenuContext.Instance.NeedToSendEncashmentCheckToEmail;
            }
        }

        /// <summary>
        /// Refreshes the computed IsValidatorBlocked binding.
        /// </summary>
        private void VlaidatorBlocked(object sender, VlaidatorBlockedEventArgs e)
        {
            NotifyPropertyChanged(nameof(IsValidatorBlocked));
        }

        private void ValidatorHopperJammed(object sender, DispensingBillEventArgs e)
        {
            ValidatorStateText = "Завантажувальний механізм (хопер) заблокований.";
        }

        /// <summary>
        /// A payout error clears the wait so another move may start at once. The error is shown by
        /// name and as a hex number; for example, a value of 10 is shown as (A).
        /// </summary>
        private void OnErrorDuringPayout(object sender, ErrorDuringPayoutEventArgs e)
        {
            _nextBanknoteMoveAllowedAt = null;
            var message = LanguageContext.TranslateWithDefault(3014, "Продовження неможливе");
            Logger.Info($"Відображення вікна про помилку згрузки банкноти. ({message})");
            UIDispatcher.ShowBillJammedPopUp(message,
                                            string.Format("Поммлка під час переміщення банкноти в стекер. {0} ({1:X}).", e.Error, (byte)e.Error),
                                            BanknoteMoveIntervalMinutes);
        }

        /// <summary>
        /// Logs each bill moved from the payout module to the stacker. Entries with a zero
        /// denomination are skipped.
        /// </summary>
        private void ValidatorOnSmartEmptying(object sender, DispensingBillEventArgs e)
        {
            try
            {
                if (e.Bills.Any())
                {
                    foreach (var bill in e.Bills)
                    {
                        if (bill.UlDenomination != 0) //заглушка что бы можно было вручную закрыть лог что одна купюра ушла в стекер
                        {
                            Logger.Info($"Переміщено {bill.UlDenomination} {bill.ValidatorCurrency} з модуля видачі в стекер.");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Ends a bill move. The 30-minute wait is set even when no move was in progress. Only a
        /// move started by ButtonEncashClickInternal (flag set) goes on, and the flag is cleared
        /// under the lock so the encashment is started once. Then the stacker hint changes, a full
        /// encashment starts on a background thread, the page timeout becomes 120, the bill move
        /// queue is ended and the screensaver timer restarts.
        /// </summary>
        private void ValidatorOnSmartEmptied(object sender, DispensingBillEventArgs e)
        {
            _nextBanknoteMoveAllowedAt = DateTime.Now.AddMinutes(BanknoteMoveIntervalMinutes);
            Logger.Info("Завершили згрузку банкнот...");
            lock (_smartEmptiedLocker)
            {
                if (_inProcessOfMovingBills == false)
                    return;
                //В идеале при закрытом(кассета банкнотопримника вытянута) валидаторе данный SmartEmptied не может вызыватся
                //Мы стремимся закрыть SmartEmptied - обязательно при таком исходе от валидатора необходимо загрузить купюры с выдающего модуля
                _inProcessOfMovingBills = false;
            }

            ShowStackerMessage("ЗНІМІТЬ СТЕКЕР");

            Logger.Info("Проведення інкасації...");
            PartialEncashmentButton_Click(true, null); //чтобы поймать exception вручную выполняем инкасацию
            SetTimeout(120);
            PaymentsReceiver.EndBillMoving(); //сбросили очередь пополнения, благодаря этому перед кассетированием завершается обработка купюр на стороне
            UIDispatcher.StartTimer(); //важно перезапустить таймер ибо согласно порядку действий сначало вытаскивается кассета, потом вытаскивается стекер(при определение кассеты мы добавили сброс таймера)
        }

        private void OnBillTransferedToStacker(object sender, BillTransferedToStackerEventArgs e)
        {
            // перезапускаем startTimer в каждом событии вкладывания купюр в стекер при этом
            UIDispatcher.StartTimer();
        }

        #region filling forms

        /// <summary>
        /// Fills the general settings form from ModuleContext.Settings and kiosk data. An empty
        /// printer list gets one default printer entry so the printer editor has an item. Cassette
        /// capacity shows "1000" when the kiosk property is empty. A light theme period found in
        /// properties locks period editing and is copied into the UI settings.
        /// </summary>
        private void FillControls()
        {
            var s = ModuleContext.Settings;
            var dBKioskData = DependencyManager.Resolve<IDBKioskData>();

            if (ModuleContext.Settings.PrintersSettings.Printers.Count == 0)
            {
                s.PrintersSettings.Printers.Add(new PrinterTypeSettings());
            }

            NextRebootTime.Text = "Час наступного перезавантаження: " + App.NextRestartDate.ToString(CultureInfo.InvariantCulture);
            ConnectIntervalTime.Text = string.Format("Частота виходу на звязок: {0} хв", App.ConnectInterval.TotalMinutes);
            MaxNotSendPaymentsCount.Text = s.NotSendPaymentsLimit.ToString(CultureInfo.InvariantCulture);

            WorkWithoutPrinter.Text = s.PrintersSettings.WorkWithoutPrinter.ToString(CultureInfo.InvariantCulture);
            var value = CasetteCapacityValue;
            CassetteCapacity.Text = string.IsNullOrEmpty(value) ? "1000" : value;

            //Читаем расширенные параметры светлой темы
            var lightThemePeriod = SkinHelper.GetLightThemePeriodFromProperties();
            AllowChangeThemePeriod = lightThemePeriod == null;
            if (!AllowChangeThemePeriod)
            {
                s.UISettings.LightThemeFromTime = lightThemePeriod.From;
                s.UISettings.LightThemeToTime = lightThemePeriod.To;
            }

            // To-dos load in the background, so the form does not wait for them.
            Run.OnBackgroundThread(() => ModuleContext.ToDoManager.LoadToDos());

            //Work with system events settings
            var tasks = s.SystemTaskSettings.Settings;
            // Each stored system task fills the controls of its own type. Times are stored as
            // minutes and shown by TimeToString as hours and minutes. The low-memory task's
            // BeginTime is a plain number, formatted with N0, which uses the current culture's
            // group separator. A null task list clears every field.
            if (tasks != null)
            {
                foreach (var systemEvent in tasks)
                {
                    switch (systemEvent.EventType)
                    {
                        case SystemEventType.Hibernate:
                            SleepEventBeginTime.Text = TimeToString(systemEvent.BeginTime);
                            SleepEventEndTime.Text = TimeToString(systemEvent.EndTime);
                            SleepEventEnabled.IsChecked = systemEvent.IsEnabled;
                            break;
                        case SystemEventType.Shutdown:
                            ShutDownEventTime.Text = TimeToString(systemEvent.BeginTime);
                            ShutDownEventEndTime.Text = TimeToString(systemEvent.EndTime);
                            ShutDownEnabled.IsChecked = systemEvent.ExecutedInSpecifiedTimeInterval;
                            ShutDownEventEnabled.IsChecked = systemEvent.IsEnabled;
                            break;
                        case SystemEventType.Hybernate:
                            HibernateEventBeginTime.Text = TimeToString(systemEvent.BeginTime);
                            HibernateEventEndTime.Text = TimeToString(systemEvent.EndTime);
                            HibernateEventEnabled.IsChecked = systemEvent.IsEnabled;
                            break;
                        case SystemEventType.NotEnoughMemory:
                            LowMemoryEventPeriod.Text = systemEvent.BeginTime.ToString("N0");
                            LowMemoryEventEnabled.IsChecked = systemEvent.IsEnabled;
                            LowMemoryEventLimit.Text = systemEvent.Options;
                            break;
                        case SystemEventType.DisplayOff:
                            ScreenOffEventBeginTime.Text = TimeToString(systemEvent.BeginTime);
                            ScreenOffEventEndTime.Text = TimeToString(systemEvent.EndTime);
                            ScreenOffEventEnabled.IsChecked = systemEvent.IsEnabled;
                            break;
                        case SystemEventType.RestartOnClicks:
                            RebootOnNoClickEventBeginTime.Text = TimeToString(systemEvent.BeginTime);
                            RebootOnNoClickEventEnabled.IsChecked = systemEvent.IsEnabled;
                            RebootOnNoClickEventEndTime.Text = TimeToString(systemEvent.EndTime);
                            RebootOnNoClickEventPeriod.Text = systemEvent.Options;
                            break;
                    }
                }
            }
            else
            {
                SleepEventBeginTime.Text = string.Empty;
                SleepEventEndTime.Text = string.Empty;
                SleepEventEnabled.IsChecked = false;

                ShutDownEventTime.Text = string.Empty;
                ShutDownEventEndTime.Text = string.Empty;
                ShutDownEnabled.IsChecked = false;
                ShutDownEventEnabled.IsChecked = false;

                HibernateEventBeginTime.Text = string.Empty;
                HibernateEventEndTime.Text = string.Empty;
                HibernateEventEnabled.IsChecked = false;

                ScreenOffEventBeginTime.Text = string.Empty;
                ScreenOffEventEndTime.Text = string.Empty;
                ScreenOffEventEnabled.IsChecked = false;

                LowMemoryEventPeriod.Text = string.Empty;
                LowMemoryEventEnabled.IsChecked = false;
                LowMemoryEventLimit.Text = string.Empty;

                RebootOnNoClickEventBeginTime.Text = string.Empty;
                RebootOnNoClickEventEnabled.IsChecked = false;
                RebootOnNoClickEventEndTime.Text = string.Empty;
                RebootOnNoClickEventPeriod.Text = string.Empty;
            }
        }

        /// <summary>
        /// Fills the network and device form. The modem brand list is "Auto" followed by the
        /// configured brands, and an empty stored brand selects "Auto". The connection timeout is
        /// shown in minutes. Interfaces are copied into an ObservableCollection so UpPriority and
        /// DownPriority can reorder them in place.
        /// </summary>
        private void FillDeviceControls()
        {
            var s = ModuleContext.Settings;
            var gprsSettings = ModuleContext.SettingsManager.GprsSettings;

            GPRSModemBrand.Items.Clear();
            GPRSModemBrand.Items.Add("Auto");

            foreach (var item in gprsSettings.Settings)
            {
                GPRSModemBrand.Items.Add(item.Name);
            }

            ConnectionBrokenTimeout.Text = s.NetworkSettings.ConnectionTimeout.TotalMinutes.ToString(CultureInfo.InvariantCulture);
            ConnectionAbortiveAttemptsCount.Text = s.NetworkSettings.RetryCount.ToString(CultureInfo.InvariantCulture);
            PriorityCheckFrequencyBox.Text = s.NetworkSettings.PriorityCheckFrequency.ToString(CultureInfo.InvariantCulture);

            var brand = s.NetworkSettings.ModemSettings.Brand;

            GPRSModemBrand.SelectedValue = string.IsNullOrEmpty(brand) ? "Auto" : brand;

            var interfaces = new ObservableCollection<INetworkInterfaceWrapper>();

            foreach (var item in ModuleContext.ConnectionManager.Interfaces)
            {
                interfaces.Add(item);
            }

            NetworkInterfacesList.ItemsSource = interfaces;

            var sendATComandBtn = SendATCommandBtn;
            var comboListATComand = ATCommadCombo;
            var refreshSimInfoBtn = RefreshSimBtn;
            // AT command and SIM controls are enabled only when at least one modem exists.
            var @lock = ModuleContext.ConnectionManager.Modems?.Any() == true;
            refreshSimInfoBtn.IsEnabled = comboListATComand.IsEnabled = sendATComandBtn.IsEnabled = @lock;

            UpdatePosControls();
            UpdateNfcReaderControls();
            UpdateCoinAcceptorControls();
            UpdateBarcodeReaderControls();

            // The dispenser cells are loaded into the backing fields and not through the Cell
            // setters, so loading does not call AddProduct or rewrite the cells. Notifications are
            // raised afterwards.
            _cell1 = _dispenserManager.GetCellProduct(1)?.Value;
            _cell2 = _dispenserManager.GetCellProduct(2)?.Value;
            _cell3 = _dispenserManager.GetCellProduct(3)?.Value;
            _cell4 = _dispenserManager.GetCellProduct(4)?.Value;

            NotifyPropertyChanged(nameof(Cell1));
            NotifyPropertyChanged(nameof(Cell2));
            NotifyPropertyChanged(nameof(Cell3));
            NotifyPropertyChanged(nameof(Cell4));
        }

        /// <summary>
        /// Opening the POS may take a while, so it runs on a thread pool thread. The results are
        /// copied into locals before the manager is disposed, and only then are they applied on the
        /// UI thread. Errors from controls there are logged.
        /// </summary>
        private void UpdatePosControls()
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(o =>
                                                          {
                                                              bool isInit;
                                                              string posModelText;
                                                              string libVersionText = "unknown";
                                                              using (var manager = DependencyManager.Resolve<IPosPaymentManager>())
                                                              {
                                                                  isInit = manager.Open(false, true);
                                                                  posModelText = isInit ? manager.GetModel() + "\n" + manager.GetSerial() : "Неизвестно";
                                                                  libVersionText = manager.LibVersion ?? libVersionText;
                                                              }

                                                              Run.OnUiThread(this, () =>
                                                              {
                                                                  try
                                                                  {
                                                                      PosStateText = isInit ? "ОК" : "Не найден";
                                                                      PosModelText = posModelText;
                                                                      PosLibVersionText = isInit ? libVersionText : string.Empty;
                                                                      ButtonTestPOS.IsEnabled = isInit;
                                                                      // Search is offered only when the POS is not
                                                                      // initialized. For an Ethernet connection both IP
                                                                      // and port must also be complete; for Serial no such
                                                                      // check applies.
                                                                      ButtonFindPOS.IsEnabled = !isInit &&
                                                                                                (PosConnectionType.SelectedValue.ToString() == ConnectionType.Ethernet.ToString()
                                                                                                     ? PosIp.IsComplete && PosPort.IsComplete
                                                                                                     : true);
                                                                      ButtonActivatePOS.IsEnabled = !isInit;
                                                                      ButtonDeactivatePOS.IsEnabled = !isInit;
                                                                      ButtonSettlementPOS.IsEnabled = isInit;
                                                                      // Firmware update is offered only for one POS type
                                                                      // from PaymentMethod, and only when that POS is
                                                                      // initialized.
                                                                      ButtonUpdateFirmwarePOS.IsEnabled =
                                                                          ((PosType.SelectedValue?.ToString() == PaymentMethod.POSTerminalVeriFone.ToString()) && isInit);
                                                                  }
                                                                  catch (Exception e)
                                                                  {
                                                                      Logger.Error(e.Message, e);
                                                                  }
                                                              });
                                                          }));
        }

        /// <summary>
        /// Opens the NFC reader synchronously. Its model and serial are shown when it is
        /// initialized. ІsFound is raised to true when the open succeeds, but never lowered here.
        /// Card handlers are attached only to an initialized device, using remove-then-add.
        /// </summary>
        private void UpdateNfcReaderControls()
        {
            using (var manager = DependencyManager.Resolve<IDeviceSearchManager<INfcReader>>())
            {
                bool isInit = manager.Open(false);
                NfcReaderModelText = isInit ? manager.Device.GetModel() + " " + manager.Device.GetSerial() : "Неизвестно";

                if (manager.Device.ІsFound == false)
                {
                    manager.Device.ІsFound = isInit;
                }

                if (isInit)
                {
                    manager.Device.CardInserted -= CardReaderOnCardInserted;
                    manager.Device.CardInserted += CardReaderOnCardInserted;
                    manager.Device.CardRemoved -= DeviceOnCardRemoved;
                    manager.Device.CardRemoved += DeviceOnCardRemoved;
                }

                ButtonFindNfc.IsEnabled = !isInit;
                // The service card registration button shows only with a working reader and card
                // login not disabled in settings.
                var showServiceCardRegistration = isInit && !DependencyManager.Resolve<IServiceCardSettings>().CardLoginDisabled;
                ServiceCardLabel.Visibility = ServiceCardButton.Visibility = showServiceCardRegistration ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Card-style remove-then-add subscription for coin events, then search and test buttons
        /// set from the open result: Find when the device is absent, Start and Stop when it is
        /// present.
        /// </summary>
        private void UpdateCoinAcceptorControls()
        {
            using (var manager = DependencyManager.Resolve<IDeviceSearchManager<ICoinAcceptor>>())
            {
                bool isInit = manager.Open(false);
                if (isInit)
                {
                    manager.Device.CoinAccepted -= DeviceOnCoinAccepted;
                    manager.Device.CoinAccepted += DeviceOnCoinAccepted;
                    manager.Device.ErrorMessageAccepted -= DeviceOnErrorMessageAccepted;
                    manager.Device.ErrorMessageAccepted += DeviceOnErrorMessageAccepted;
                }

                CoinAcceptorModel = isInit ? manager.Device.GetModel() + " " + manager.Device.GetSerial() : "Неизвестно";

                ButtonFindCoinAcceptor.IsEnabled = !isInit;
                ButtonTestStartCoinAcceptor.IsEnabled = isInit;
                ButtonTestStopCoinAcceptor.IsEnabled = isInit;
            }
        }

        /// <summary>
        /// Model and serial are refreshed only when the barcode reader is in use. The status and
        /// read handlers are attached in either case, and OnPageUnloaded detaches them.
        /// </summary>
        private void UpdateBarcodeReaderControls()
        {
            if (BarcodeHelper.UseBarcodeReader())
            {
                BarcodeReaderDeviceInfo = BarcodeHelper.BarcodeReader?.GetModel();
                BarcodeReaderSerial = BarcodeHelper.BarcodeReader?.GetSerial() ?? "";
            }

            BarcodeHelper.BarcodeReader.StatusChanged += BarcodeReaderStatusChanged;
            BarcodeHelper.BarcodeReader.BarcodeRead += BarcodeRead;
        }
        #endregion

        private void ButtonNewClick(object sender, RoutedEventArgs e)
        {
            UIDispatcher.ScreenContent = new ServiceMenuNewCertificate();
        }

        /// <summary>
        /// Works out whether encashment can run and in which mode. Example: a payout validator, a
        /// cassette with bills, no removal time and a stacker that is not full gives a direct
        /// encashment with the buttons labelled for encashment. If the cassette already has a
        /// removal time, the mode becomes a check copy. The partial button needs bills reported by
        /// the query with false as its second argument, which only runs for payout validators.
        /// </summary>
        private void UpdateEncashmentType(bool isPartialEncashment = false)
        {
            var lastRemovedCassetteEncashmentTime = PaymentContext.GetCassetteRemovedTime(currentCassetteId);
            bool secondPrint = lastRemovedCassetteEncashmentTime.HasValue;
            ValidatorIsPayout = validator?.IsPayout == true;
            bool availabilityNotesInCass = PaymentContext.GetCassetteBillsInfo(currentCassetteId).Any();
            bool cassetteFull = ValidatorIsPayout && validator.CurrentState == ValidatorState.CassetteFull;
            bool directEncashment = ValidatorIsPayout ? availabilityNotesInCass && !cassetteFull : availabilityNotesInCass;
            bool availabilityNotesInAcceptor = ValidatorIsPayout && PaymentContext.GetCassetteBillsInfo(currentCassetteId, false).Any();
            bool result = secondPrint || directEncashment; //условие блокировки гуев для проведения инкасации

            string description = string.Empty; //строка с причиной невозможности быстрого доступа
            if (cassetteFull)
            {
                description += "Стекер заповнений ";
            }

            if (secondPrint)
            {
                description = "повторная печать чека инкассации";
            }
            else
            {
                if (directEncashment)
                {
                    description = "непосредственная инкассация";
                }
                else
                {
                    description = "отсутствие купюр в стекере";
                }
            }

            Logger.InfoFormat("Инкассация {0} может быть произведена. Причина: {1}", result ? string.Empty : "не" ,description);
            // Invoked synchronously on the UI thread, because this method runs from both the UI
            // and background threads.
            Run.InvokeOnUiThread(Dispatcher, () =>
            {
                if (result)
                {
                    EncashmentType.Text = "Поточний режим: " + (secondPrint ? "повторний друк чеку" : "проведення інкасації");

                    if (!isPartialEncashment)
                        EncashmentButton.Content = secondPrint ? "Роздрукувати копію чеку" : "Провести інкасацію";

                    PartialEncashmentButton.Content = secondPrint ? "Роздрукувати копію чеку" : "Провести часткову інкасацію";
                }
                else
                {
                    EncashmentType.Foreground = Brushes.OrangeRed;
                    EncashmentType.Text = "Інкасація не може бути проведена. Купюри в стекері відсутні";
                }

                EncashmentButton.IsEnabled = result;
                PartialEncashmentButton.IsEnabled = availabilityNotesInAcceptor;
                EmailSendButton.IsEnabled = result;
            });
        }

        /// <summary>
        /// Reports a missing address in the status line. Otherwise it mails the check of the last
        /// removed cassette.
        /// </summary>
        private void SendEncashmentCheck(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(EMailBox.Text))
            {
                Run.InvokeOnUiThread(Dispatcher, () =>
                {
                    EmailSendStatus.Text = "Вкажiть пошту, куди вiдправити";
                    EmailSendStatus.Foreground = Brushes.OrangeRed;
                });
                return;
            }
            SendEncashmentMail();
        }

        /// <summary>
        /// Uses the last removed cassette. A null cassette or id 0 throws, and the message is then
        /// shown in the email status. The status line is set directly, so callers call this on the
        /// UI thread.
        /// </summary>
        private void SendEncashmentMail()
        {
            try
            {
                Cassette cassette = PaymentContext.LastRemovedCassette;
                if (cassette == null || cassette.CassetteID == 0)
                {
                    throw new ArgumentException("В БД не найдена кассета. Печать инкассационного чека не может быть произведена");
                }
                SendCheckToEmail(EMailBox.Text, cassette.CassetteID, Garvifen.Terminal.Modules.Certificates.TerminalID);
            }
            catch (Exception e)
            {
                Logger.Error(e.Message, e);
                EmailSendStatus.Text = e.Message;
                EmailSendStatus.Foreground = Brushes.OrangeRed;
            }
        }

        /// <summary>
        /// Callback passed to PerformEncash. It renders the last removed cassette's check as a 420
        /// by 760 image and hands it to the UI thread asynchronously. Failures are only logged.
        /// </summary>
        private void ShowEncashmentCheck()
        {
            try
            {
                Cassette cassette = PaymentContext.LastRemovedCassette;
                if (cassette == null || cassette.CassetteID == 0)
                {
                    throw new ArgumentException("В БД не найдена кассета. Печать инкассационного чека не может быть произведена");
                }
                var image = ModuleContext.EncashmentManager.GetEncashCheckImage(cassette.CassetteID, ServiceMenuContext.Instance.UserID, ServiceMenuContext.Instance.UserName, ServiceMenuContext.Instance.UserLogin, 420, 760);
                Run.BeginInvokeOnUiThread(null, () => { EncashmentCheckImageSource = image; });
            }
            catch (Exception e)
            {
                Logger.Error(e.Message, e);
            }
        }

        /// <summary>
        /// Sends on a background thread. SMTP host, port, SSL and credentials come from the updates
        /// service on each send, and the SMTP username is also the sender address. The check is
        /// attached as an HTML alternate view. StatusCodeException is logged without the stack
        /// trace; both failure kinds are shown in the status line.
        /// </summary>
        private void SendCheckToEmail(string address, long cassetteId, int terminalId)
        {
            Run.OnBackgroundThread(() =>
            {
                try
                {
                    UpdateEmailSendStatus("Відправка чеку інкасації...", true);
                    using (var service = ModuleContext.ConnectionManager.UpdatesService)
                    {
                        var settings = service.GetSmtpClient();
                        var smtpClient = new SmtpClient
                        {
                            Host = settings.Host,
                            Port = settings.Port,
                            EnableSsl = settings.Ssl,
                            Credentials = new NetworkCredential(settings.Username, settings.Password)
                        };
                        using (var mailMessage = new MailMessage(settings.Username, address))
                        {
                            mailMessage.Subject = string.Format("Чек инкассации {0} по терминалу {1}", cassetteId, terminalId);
                            var html = ModuleContext.EncashmentManager.GetEncashCheckForEmail(cassetteId, ServiceMenuContext.Instance.UserID, ServiceMenuContext.Instance.UserName, ServiceMenuContext.Instance.UserLogin);
                            mailMessage.AlternateViews.Add(MailHelper.CreateHtmlView(html));
                            smtpClient.Send(mailMessage);
                        }
                        UpdateEmailSendStatus("Чек інкасації успішно відправлений", true);
                    }
                }
                catch (StatusCodeException ex)
                {
                    Logger.Error(ex.Message);
                    UpdateEmailSendStatus(ex.Message, false);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex.Message, ex);
                    UpdateEmailSendStatus(ex.Message, false);
                }
            });
        }

        /// <summary>
        /// Marshals to the UI thread; green marks progress and success, orange-red marks failure.
        /// </summary>
        private void UpdateEmailSendStatus(string message, bool isOk)
        {
            Run.OnUiThread(this, () =>
            {
                EmailSendStatus.Text = message;
                EmailSendStatus.Foreground = isOk ? Brushes.Green : Brushes.OrangeRed;
            });
        }

        /// <summary>
        /// Builds the certificate chain without revocation checks. An empty ChainStatus means the
        /// chain built cleanly. Otherwise the status texts of all entries other than NoError are
        /// joined into the label, which turns red. A null certificate leaves every field unchanged.
        /// </summary>
        private void ViewCertificate(X509Certificate2 cert)
        {
            if (cert != null)
            {
                var chain = new X509Chain { ChainPolicy = { RevocationMode = X509RevocationMode.NoCheck } };
                chain.Build(cert);

                if (chain.ChainStatus.Length != 0)
                {
                    var status = chain.ChainStatus
                        .Where(x => x.Status != X509ChainStatusFlags.NoError)
                        .Aggregate(string.Empty, (current, x) => current + x.StatusInformation);
                    labelStatus.Text = status;
                    labelStatus.Background = Brushes.IndianRed;
                }
                else
                {
                    labelStatus.Text = "Сертифікат дійсний";
                }

                labelVersion.Text = cert.Version.ToString(CultureInfo.InvariantCulture);
                labelSerial.Text = cert.SerialNumber;
                labelSignatureAlgorithm.Text = cert.SignatureAlgorithm.FriendlyName;
                labelIssuer.Text = cert.Issuer;
                labelNotBefore.Text = cert.NotBefore.ToString(CultureInfo.InvariantCulture);
                labelNotAfter.Text = cert.NotAfter.ToString(CultureInfo.InvariantCulture);
                labelSubject.Text = cert.Subject;
                labelPublicKey.Text = string.Format("{0} ({1} бита)", cert.PublicKey.Oid.FriendlyName, cert.PublicKey.Key.KeySize);
                labelThumbprint.Text = cert.Thumbprint;
                labelHasPrivateKey.Text = cert.HasPrivateKey ? "Присутній" : "Відсутній";
            }
        }

        /// <summary>
        /// Writes the form back into ModuleContext.Settings, saves it and reapplies the system task
        /// schedule. Numeric fields change only when they parse as int; empty or bad text keeps the
        /// previous value. A modem brand of null or "Auto" is stored as null, so the brand is
        /// chosen automatically.
        /// </summary>
        private void SaveSetting()
        {
            var s = ModuleContext.Settings;
            var dBKioskData = DependencyManager.Resolve<IDBKioskData>();

            if (GPRSModemBrand.SelectedValue == null || Equals(GPRSModemBrand.SelectedValue, "Auto"))
            {
                s.NetworkSettings.ModemSettings.Brand = null;
            }
            else
            {
                s.NetworkSettings.ModemSettings.Brand = GPRSModemBrand.SelectedValue.ToString();
            }

            var txtConnectionAbortiveAttemptsCount = ConnectionAbortiveAttemptsCount.Text;

            if (!string.IsNullOrEmpty(txtConnectionAbortiveAttemptsCount))
            {
                int connectionAbortiveAttemptsCount;
                if (int.TryParse(txtConnectionAbortiveAttemptsCount, out connectionAbortiveAttemptsCount))
                {
                    s.NetworkSettings.RetryCount = connectionAbortiveAttemptsCount;
                }
            }

            var txtPriorityCheckFrequency = PriorityCheckFrequencyBox.Text;

            if (!string.IsNullOrEmpty(txtPriorityCheckFrequency))
            {
                int priorityCheckFrequency;
                if (int.TryParse(txtPriorityCheckFrequency, out priorityCheckFrequency))
                {
                    s.NetworkSettings.PriorityCheckFrequency = priorityCheckFrequency;
                }
            }

            var txtConnectionThroughTimeout = ConnectionBrokenTimeout.Text;

            if (!string.IsNullOrEmpty(txtConnectionThroughTimeout))
            {
                int connectionThroughTimeout;
                if (int.TryParse(txtConnectionThroughTimeout, out connectionThroughTimeout))
                {
                    s.NetworkSettings.ConnectionTimeout = TimeSpan.FromMinutes(connectionThroughTimeout);
                }
            }

            // Interface priority follows list order, starting from 1. For example, [Ethernet,
            // Modem] gives priorities 1 and 2. Reorder is then called and the resulting interface
            // settings are stored.
            if (NetworkInterfacesList.ItemsSource is IEnumerable<INetworkInterfaceWrapper> list)
            {
                var i = 1;
                foreach (var item in list)
                {
                    item.Priority = i++;
                }

                ModuleContext.ConnectionManager.Reorder();
            }

            s.NetworkSettings.InterfaceSettings = ModuleContext.ConnectionManager.CurrentSettings;

            var txtCassetteCapacity = CassetteCapacity.Text;
            var casCapacity = CasetteCapacityValue;
            // Capacity goes to the kiosk property only when it differs from the stored value and
            // parses as int. The change is logged with the user and written to the event log only
            // when the update succeeds.
            if (!string.IsNullOrEmpty(txtCassetteCapacity) && txtCassetteCapacity != casCapacity)
            {
                int casetteCapacity;
                if (int.TryParse(txtCassetteCapacity, out casetteCapacity) && dBKioskData.UpdateKioskProperty(nameof(KioskPropertyKeys.CasetteCapacity), txtCassetteCapacity, false))
                {
                    Logger.InfoFormat("Змінено CasetteCapacity. UserLogin: {0}, UserName:{1}, NewValue:{2}", UserLogin, UserName, casetteCapacity);
                    DBContext.EventManager.AddToEventLog(EventSource.ControlPanel, EventCode.ChangedCasetteCapacity, txtCassetteCapacity);
                }
            }

            if (!string.IsNullOrEmpty(WorkWithoutPrinter.Text))
            {
                // Only the exact text "True" enables work without a printer; any other non-empty
                // text disables it.
                s.PrintersSettings.WorkWithoutPrinter = WorkWithoutPrinter.Text == "True";
            }

            var txtNotSendPaymentsLimit = MaxNotSendPaymentsCount.Text;

            if (!string.IsNullOrEmpty(txtNotSendPaymentsLimit))
            {
                int notSendPaymentsLimit;
                if (int.TryParse(txtNotSendPaymentsLimit, out notSendPaymentsLimit))
                {
                    s.NotSendPaymentsLimit = notSendPaymentsLimit;
                }
            }

            var skin = ActiveUiSkin.SelectedValue?.ToString();
            if (skin != null && s.UISettings.Skin != skin)
            {
                Logger.InfoFormat("Змінено Skin. UserLogin: {0}, UserName:{1}, NewValue:{2}", UserLogin, UserName, skin);
                s.UISettings.Skin = skin;
            }

            var settingAboveSkin = ActiveSettingAboveSkin.SelectedValue;
            if (settingAboveSkin != null)
            {
                s.UISettings.SettingAboveSkin = settingAboveSkin.ToString();
            }

            // The task list is rebuilt from the form as six entries in a fixed order, replacing
            // the stored list. Times are converted by ToTimeSpan to minutes; for example, "22:30"
            // gives 1350. Shutdown starts by interval when ShutDownEnabled is checked and by time
            // otherwise.
            var shutDownSystemTaskEvent = new SystemTaskSetting
                                                        {
                                                            EventStartType =
                                                                ShutDownEnabled.IsChecked.GetValueOrDefault()
                                                                    ? SystemEventStartType.Interval
                                                                    : SystemEventStartType.Time,
                                                            EventType = SystemEventType.Shutdown,
                                                            BeginTime = ToTimeSpan(ShutDownEventTime.Text).TotalMinutes,
                                                            EndTime = ToTimeSpan(ShutDownEventEndTime.Text).TotalMinutes,
                                                            IsEnabled = ShutDownEventEnabled.IsChecked.GetValueOrDefault(),
                                                            ExecutedInSpecifiedTimeInterval = ShutDownEnabled.IsChecked.GetValueOrDefault()
                                                        };

            var sleepSystemTaskEvent = new SystemTaskSetting
                                                    {
                                                        EventType = SystemEventType.Hibernate,
                                                        BeginTime = ToTimeSpan(SleepEventBeginTime.Text).TotalMinutes,
                                                        EndTime = ToTimeSpan(SleepEventEndTime.Text).TotalMinutes,
                                                        IsEnabled = SleepEventEnabled.IsChecked.GetValueOrDefault()
                                                    };

            var hibernateSystemTaskEvent = new SystemTaskSetting
                                                        {
                                                            EventType = SystemEventType.Hybernate,
                                                            BeginTime = ToTimeSpan(HibernateEventBeginTime.Text).TotalMinutes,
                                                            EndTime = ToTimeSpan(HibernateEventEndTime.Text).TotalMinutes,
                                                            IsEnabled = HibernateEventEnabled.IsChecked.GetValueOrDefault()
                                                        };
            var lowMemoryEventTaskEvent = new SystemTaskSetting
                                                         {
                                                             EventType = SystemEventType.NotEnoughMemory,
                                                             EventStartType = SystemEventStartType.Events
                                                         };

            // The low-memory task is stored as enabled only when its box is ticked and its period
            // parses as int. A bad period leaves BeginTime at 0.
            var lowMemoryPeriodIsOk = int.TryParse(LowMemoryEventPeriod.Text, out var lowMemoryPeriod);

            lowMemoryEventTaskEvent.BeginTime = lowMemoryPeriod;
            lowMemoryEventTaskEvent.Options = LowMemoryEventLimit.Text;
            lowMemoryEventTaskEvent.IsEnabled = LowMemoryEventEnabled.IsChecked.GetValueOrDefault() & lowMemoryPeriodIsOk;

            var screenOffSystemTaskEvent = new SystemTaskSetting
                                                      {
                                                          EventType = SystemEventType.DisplayOff,
                                                          BeginTime = ToTimeSpan(ScreenOffEventBeginTime.Text).TotalMinutes,
                                                          EndTime = ToTimeSpan(ScreenOffEventEndTime.Text).TotalMinutes,
                                                          IsEnabled = ScreenOffEventEnabled.IsChecked.GetValueOrDefault()
                                                      };

            var rebootOnNoClickSystemTaskEvent = new SystemTaskSetting
                                                            {
                                                                EventType = SystemEventType.RestartOnClicks,
                                                                BeginTime = ToTimeSpan(RebootOnNoClickEventBeginTime.Text).TotalMinutes,
                                                                EndTime = ToTimeSpan(RebootOnNoClickEventEndTime.Text).TotalMinutes,
                                                                Options = RebootOnNoClickEventPeriod.Text,
                                                                IsEnabled = RebootOnNoClickEventEnabled.IsChecked.GetValueOrDefault()
                                                            };

            s.SystemTaskSettings.Settings = new[]
                                                {
                                                    shutDownSystemTaskEvent,
                                                    sleepSystemTaskEvent,
                                                    hibernateSystemTaskEvent,
                                                    lowMemoryEventTaskEvent,
                                                    screenOffSystemTaskEvent,
                                                    rebootOnNoClickSystemTaskEvent
                                                };

            // Settings are saved before SystemTaskDispatcher.Dispatch, so the new schedule is
            // applied with saved values.
            ModuleContext.SettingsManager.Save();
            SystemTaskDispatcher.Dispatch();
        }

        /// <summary>
        /// Closes and reopens the validator from ModuleContext. Failures are logged.
        /// </summary>
        private void Reinitialization()
        {
            try
            {
                ModuleContext.CashValidator.Close();
                ModuleContext.CashValidator.Open();
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
            }
        }

        /// <summary>
        /// Moves the selected interface one place up: it is removed and reinserted at index - 1,
        /// but not below 0, so the first item stays first. The selection follows the item.
        /// </summary>
        private void UpPriority(object sender, RoutedEventArgs e)
        {
            var networkInterface = NetworkInterfacesList.SelectedValue as INetworkInterfaceWrapper;
            var items = NetworkInterfacesList.ItemsSource as ObservableCollection<INetworkInterfaceWrapper>;
            if (networkInterface != null && items != null)
            {
                var currentIndex = items.IndexOf(networkInterface);
                items.RemoveAt(currentIndex);

                var newIndex = Math.Max(currentIndex - 1, 0);

                items.Insert(newIndex, networkInterface);
                NetworkInterfacesList.SelectedIndex = newIndex;
            }
        }

        /// <summary>
        /// Moves it one place down. The target index is clamped against the count before removal.
        /// For example, with three items, index 1 goes to 2, and the last item at index 2 is
        /// removed and reinserted at 2, which is the end again.
        /// </summary>
        private void DownPriority(object sender, RoutedEventArgs e)
        {
            var networkInterface = NetworkInterfacesList.SelectedValue as INetworkInterfaceWrapper;
            var items = NetworkInterfacesList.ItemsSource as ObservableCollection<INetworkInterfaceWrapper>;
            if (networkInterface != null && items != null)
            {
                var currentIndex = items.IndexOf(networkInterface);

                var newIndex = Math.Min(currentIndex + 1, items.Count - 1);
                items.RemoveAt(currentIndex);

                items.Insert(newIndex, networkInterface);
                NetworkInterfacesList.SelectedIndex = newIndex;
            }
        }

        /// <summary>
        /// Converts minutes to "HH:mm" using only hours and minutes, so whole days are dropped. For
        /// example, 1350 gives "22:30" and 1500 gives "01:00".
        /// </summary>
        private string TimeToString(double time)
        {
            var t = TimeSpan.FromMinutes(time);
            return $"{t.Hours:00}:{t.Minutes:00}";
        }

        /// <summary>
        /// Parses "H:M" into a time of day. For example, "7:5" gives 07:05. Any problem, such as
        /// empty text, no colon or a non-number, is caught and gives a zero TimeSpan.
        /// </summary>
        private TimeSpan ToTimeSpan(string time)
        {
            try
            {
                var t = time.Split(':');
                var h = Convert.ToInt32(t[0]);
                var m = Convert.ToInt32(t[1]);

                return new TimeSpan(0, h, m, 0);
            }
            catch (Exception)
            {
                return new TimeSpan();
            }
        }

        /// <summary>
        /// Hides the progress bar and shows either the worker's error in maroon or the destination
        /// folder. In both cases the copy button is enabled again.
        /// </summary>
        private void WorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            ProgressBarCopy.Visibility = Visibility.Hidden;

            if (e.Error != null)
            {
                LabelCopyLogFiles.Foreground = Brushes.Maroon;
                LabelCopyLogFiles.Text = e.Error.Message;
            }
            else if (!e.Cancelled)
            {
                LabelCopyLogFiles.Text = "Файли журналу успішно скопійовані в " + e.Result;
            }

            ButtonCopyLogFiles.IsEnabled = true;
        }

        /// <summary>
        /// The first report carries an int, the number of files plus the two event journals, and
        /// sets the bar's maximum. String reports name the item being copied. Every report,
        /// including the first, moves the bar on by one.
        /// </summary>
        private void WorkerProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (e.UserState != null)
            {
                if (e.UserState is int)
                {
                    ProgressBarCopy.Maximum = Convert.ToDouble(e.UserState);
                }
                else if (e.UserState is string)
                {
                    LabelCopyLogFiles.Text = "Копіювання файлу " + Convert.ToString(e.UserState);
                }
            }

            ProgressBarCopy.Value++;
        }

        /// <summary>
        /// Uses only the first removable drive it finds. It creates Logs\{terminal id}\ there, for
        /// example E:\Logs\1234\, copies every file from the system drive's Dispatcher\Logs folder
        /// over existing copies, and then exports the Application and System journals to CSV. With
        /// no removable drive it throws, and the completion handler shows the message.
        /// </summary>
        private void WorkerDoWork(object sender, DoWorkEventArgs e)
        {
            var bw = sender as BackgroundWorker;
            var found = false;

            foreach (var drive in DriveInfo.GetDrives())
            {
                if (drive.DriveType == DriveType.Removable)
                {
                    var driveName = Garvifen.Terminal.Modules.Certificates.GetTerminalID(null);
                    var drivePath = drive.Name + "Logs\\" + driveName.ToString(CultureInfo.InvariantCulture) + "\\";

                    Directory.CreateDirectory(drivePath);

                    var logPath = System.IO.Path.GetPathRoot(Environment.SystemDirectory) + "Dispatcher\\Logs\\";
                    var files = Directory.GetFiles(logPath);

                    if (bw != null)
                    {
                        bw.ReportProgress(0, files.Length + 2);

                        foreach (var item in files)
                        {
                            var fileName = System.IO.Path.GetFileName(item);
                            File.Copy(item, drivePath + fileName, true);
                            bw.ReportProgress(0, item);
                        }

                        bw.ReportProgress(0, "cистемного журналу \"Додатки\"");
                    }

                    //application
                    CopySystemJournals("Application", drivePath + "application.csv");

                    if (bw != null)
                    {
                        bw.ReportProgress(0, "системного журналу \"Система\"");
                    }

                    //system
                    CopySystemJournals("System", drivePath + "system.csv");

                    e.Result = drivePath;

                    found = true;

                    break;
                }
            }

            if (!found)
            {
                throw new Exception("Знімний носій відсутній");
            }
        }

        /// <summary>
        /// Используеться для копирования системных журналов Windows на съемный носитель
        /// </summary>
        /// <param name="journalName">имя журнала</param>
        /// <param name="path">путь сохранения журнала</param>
        private void CopySystemJournals(string journalName, string path)
        {
            // Opens the named Windows event log for reading.
            EventLog eventLog = new EventLog(journalName);

            System.Diagnostics.EventLogEntryCollection entries = eventLog.Entries;

            // Entries are written newest first, one semicolon-separated line each, in code page
            // 1251.
            using (StreamWriter writer = new StreamWriter(path, false, System.Text.Encoding.GetEncoding(1251)))
            {

                for (int i = entries.Count - 1; i >= 0; i--)
                {
                    EventLogEntry entry = entries[i];

                    string value = $"{entry.TimeGenerated};{entry.Source};{entry.EntryType};{entry.InstanceId};{entry.Category};{entry.UserName};{entry.Message}";

                    // A message that already ends with CRLF is written without an extra line
                    // break, so there are no blank lines between entries.
                    if (value.EndsWith("\r\n"))
                    {
                        writer.Write(value);
                    }
                    else
                    {
                        writer.WriteLine(value);
                    }
                }
            }

        }

        #region button click handler

        /// <summary>
        /// Resets and shows the progress bar and disables the button until WorkerRunWorkerCompleted
        /// enables it again.
        /// </summary>
        private void ButtonCopyLogFilesClick(object sender, RoutedEventArgs e)
        {
            ProgressBarCopy.Value = 0;
            ProgressBarCopy.Visibility = Visibility.Visible;
            LabelCopyLogFiles.Foreground = Brushes.Black;
            ButtonCopyLogFiles.IsEnabled = false;
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Cancels the current remote command on behalf of the logged-in service user. Errors are
        /// logged.
        /// </summary>
        private void ButtonCancelCommandClick(object sender, RoutedEventArgs e)
        {
            try
            {
                RemoteController.CancelCommand(ServiceMenuContext.Instance.UserID, ServiceMenuContext.Instance.UserLogin);
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Replaces the screen with a new page instance, which goes through the full constructor
        /// and load sequence.
        /// </summary>
        private void ButtonReturnClick(object sender, RoutedEventArgs e)
        {
            UIDispatcher.ScreenContent = new ServiceMenuBase();
        }

        /// <summary>
        /// Settings are saved before shutdown, so form changes survive the restart.
        /// </summary>
        private void ButtonRestartSoftwareClick(object sender, RoutedEventArgs e)
        {
            SaveSetting();
            DispatcherController.ShutdownDispatcher(ExitReason.Restart);
        }

        /// <summary>
        /// Same as the restart button, but the exit reason reboots the operating system.
        /// </summary>
        private void ButtonRestartOsClick(object sender, RoutedEventArgs e)
        {
            SaveSetting();
            DispatcherController.ShutdownDispatcher(ExitReason.RebootOs);
        }

        private void ServiceCardButtonClick(object sender, RoutedEventArgs e)
        {
            UIDispatcher.LoadPage(new ServiceMenuCardRegistration());
        }

        /// <summary>
        /// Syncs the time zone, then fetches UTC time from an NTP server. Success is reported only
        /// when a time came back and setting the system time worked.
        /// </summary>
        private void ButtonSyncSystemTimeClick(object sender, RoutedEventArgs e)
        {
            Logger.Info("Синхронізація часового поясу...");
            SystemTime.SyncTimeZone();
            Logger.Info("Отримання часу з NTP серверу...");
            var date = SystemTime.GetUtcNetworkTime();
            if (date != null && SystemTime.SetSystemTime(date.Value))
            {
                Logger.Info("Час успішно встановлено.");
                UIDispatcher.ShowInfoMessageBox($"Час успішно встановлено. {DateTime.Now:dd.MM.yyyy HH:mm:ss}", 10, true, false);
            }
            else
            {
                UIDispatcher.ShowInfoMessageBox($"Невдалося встановити час. {DateTime.Now:dd.MM.yyyy HH:mm:ss}", 10);
            }
        }

        /// <summary>
        /// Asks before leaving for the desktop. The first callback shuts down at once. The second
        /// opens a URL from the UrlOpenningBeforeFullShutdown kiosk property, or a built-in default
        /// when that is empty, keeps modem connections open and then shuts down.
        /// </summary>
        private void ButtonGoToDesktopClick(object sender, RoutedEventArgs e)
        {
            Logger.Info("Відкриття діалогового вікна: \"Закриття Dispathcer і вихід на робочий стіл\"");
            UIDispatcher.ShowMessageBoxExitToWindowsDialogWindow(
                @"<Span> <Color value=""Error"">Увага!</Color>&#10;" +
                    "<n>Натиснувши \"<b>Так</b>\" буде завершено роботу Dispatcher та Watchdog на 30 хв.,&#10;" +
                    "та здійснено перехід в ОС Windows.&#10;&#10;" +
                    "<b>Примітка.</b> Запустити ПЗ можливо в&#10;" +
                    "будь-який час вручну через ярлик або ж воно автоматично запуститься після закінчення таймауту в 30 хв.</n></Span>",
                    BanknoteMoveIntervalMinutes,
                    false,
                    true,
                () =>
                {
                    Logger.Info("Закриття Dispathcer і вихід на робочий стіл...");
                    DispatcherController.ShutdownDispatcher(ExitReason.ExitWindows);
                },
                () =>
                {
                   var url = DependencyManager.Resolve<IDBKioskData>().GetKioskProperty(KioskPropertyKeys.UrlOpenningBeforeFullShutdown);
                   if(string.IsNullOrEmpty(url))
                       url = "http://downloads.terminal-updates.example/Dispatcher/Archive/"; //url для резервирования действий sysadmin'а

                    Logger.Info("Відкриваємо Url перед закриттям Dispatcher.");

                    if (!ProcessHelper.OpenUrl(url))
                        Logger.Info("Не вдалося відкрити Url");

                    Logger.Info("Вимикаємо роз'єднання на модемах.");
                    DependencyManager.Resolve<IConnectionManager>()?.DoNotCloseConnection();

                    Logger.Info("Закриття Dispathcer і вихід на робочий стіл...");
                    DispatcherController.ShutdownDispatcher(ExitReason.ExitWindows);
                });
        }

        /// <summary>
        /// Runs in the background and needs a server connection. User id 0 is sent as null. Command
        /// ids come from the DefaultBaseCommands property, or a built-in list when it is empty.
        /// Entries that do not parse as int are not sent but are still listed in the confirmation.
        /// </summary>
        private void ButtonSendBaseCommadClick(object sender, RoutedEventArgs e)
        {
            Run.OnBackgroundThread(() =>
                                {
                                    try
                                    {
                                        if (!ModuleContext.ConnectionManager.IsConnected)
                                        {
                                            UIDispatcher.ShowInfoMessageBox("Не вдалося відправти базові команди на термінал.\nВідсутній зв'язок.", 10);
                                            return;
                                        }

                                        var dBKioskData = DependencyManager.Resolve<IDBKioskData>();
                                        var model = new SendGenKioskCommandsArgs()
                                        {
                                            UserId = ServiceMenuContext.Instance.UserID == 0 ? (int?)null : ServiceMenuContext.Instance.UserID,
                                            Command = new List<KioskCommandArgs>()
                                        };

                                        var kioskCommands = dBKioskData.GetKioskProperty(KioskPropertyKeys.DefaultBaseCommands);
                                        List<string> baseCommands = StringHelper.GetList(string.IsNullOrEmpty(kioskCommands) ? "6,5,12,19,32,33,36,4,3" : kioskCommands);
                                        foreach (var commandId in baseCommands)
                                        {
                                            if (int.TryParse(commandId, out var command))
                                            {
                                                model.Command.Add(new KioskCommandArgs()
                                                {
                                                    CommandId = command
                                                });
                                            }
                                        }

                                        ModuleContext.ConnectionManager.UpdatesService.SendKioskCommand(model);
                                        UIDispatcher.ShowInfoMessageBox($"Відправлені наступні команди на термінал: {string.Join(", ", baseCommands.ToArray())}.", 20);
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.Error($"Не вдалося відправти базові команди на термінал {ex.Message}", ex);
                                        UIDispatcher.ShowInfoMessageBox("Не вдалося відправти базові команди на термінал.", 10);
                                    }
                                }, 2);
        }

        /// <summary>
        /// Leaves the service menu through the page timeout path.
        /// </summary>
        private void ButtonExitClick(object sender, RoutedEventArgs e)
        {
            TimerTimeout();
        }

        private void ButtonShowLogsClick(object sender, RoutedEventArgs e)
        {
            Read();
        }

        #endregion

        /// <summary>
        /// Cuts one record from the timestamp match up to the next match, or to the end of the
        /// text. The first 23 characters are the timestamp, the thread is between the first "[" and
        /// "]", and the next seven characters are the padded level. For example, "[5] INFO
        /// Started" gives thread "5", level Info and message "Started". A malformed record throws,
        /// and Read catches it.
        /// </summary>
        LogItem ParseValue(Match match, string cache)
        {
            var nextMatch = match.NextMatch();

            var log = nextMatch.Success
                ? cache.Substring(match.Index, nextMatch.Index - match.Index)
                : cache.Substring(match.Index);

            var dateStr = log.Substring(0, 23);
            var dateParsed = DateTime.ParseExact(dateStr, "yyyy-MM-dd HH:mm:ss,fff", CultureInfo.InvariantCulture);

            int x = log.IndexOf("[", StringComparison.Ordinal);
            int y = log.IndexOf("]", StringComparison.Ordinal);

            string thread = log.Substring(x + 1, y - x - 1).Trim();

            string type = log.Substring(y + 1, 7).Trim();
            LogItemType it = (LogItemType)Enum.Parse(typeof(LogItemType), type, true);

            string message = log.Substring(y + 8).Trim();

            return new LogItem { Date = dateParsed, Message = message, ThreadName = thread, Type = it };
        }

        /// <summary>
        /// Each tick of the one-second timer reads new log text.
        /// </summary>
        private void TimerElapsed(object sender, EventArgs e)
        {
            Read();
        }

        /// <summary>
        /// Используеться для ручной проверки команд с сервера
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FetchServerCommandsClick(object sender, RoutedEventArgs e)
        {
            ModuleContext.RemoteController.ForceCommandFetch();
        }

        /// <summary>
        /// Forces a maintenance data update. With the Telegram option on, it only shows the
        /// Telegram dialog. Otherwise it logs the inspection, writes an InspectionSuccess event and
        /// shows a confirmation.
        /// </summary>
        private void InspectionButtonClick(object sender, RoutedEventArgs e)
        {
            TODataProvider.ForceUpdate();

            if (UseTeleramBotTO)
            {
                UIDispatcher.ShowTelegramTOMessageBox(2 * BanknoteMoveIntervalMinutes, true);
                return;
            }

            Logger.InfoFormat("Проведен технический осмотр. Пользователь: {0} ({1})", ServiceMenuContext.Instance.UserLogin, ServiceMenuContext.Instance.UserName);
            DBContext.EventManager.AddToEventLog(EventSource.ControlPanel, EventCode.InspectionSuccess,
                                                                "Проведен технический осмотр. Пользователь: " +
                                                                ServiceMenuContext.Instance.UserLogin + " (" +
                                                                ServiceMenuContext.Instance.UserName + ")");
            UIDispatcher.ShowTextMessageBox(1709, BanknoteMoveIntervalMinutes, true);
        }

        /// <summary>
        /// Replaces the settings with defaults, saves them and refills both forms. Each listed
        /// binding then pushes its control's current value to its source through UpdateSource.
        /// Finally the page is rebuilt on the same tab, so all bindings start over.
        /// </summary>
        private void ResetConfigButtonClick(object sender, RoutedEventArgs e)
        {
            Logger.InfoFormat("Відновлення стандартних налаштувань");
            ModuleContext.SettingsManager.Settings = new Settings();
            ModuleContext.SettingsManager.Save();
            //Перезагружаем значения из файла
            FillControls();
            FillDeviceControls();

            AllowWorkWithOutValidator.GetBindingExpression(ToggleButton.IsCheckedProperty)?.UpdateSource();
            MainMonitorPosition.GetBindingExpression(Selector.SelectedItemProperty)?.UpdateSource();
            UseSlimIfNotAccelerated.GetBindingExpression(ToggleButton.IsCheckedProperty)?.UpdateSource();
            ShowMousePointer.GetBindingExpression(ToggleButton.IsCheckedProperty)?.UpdateSource();
            AdvertisementPlayerEnabled.GetBindingExpression(ToggleButton.IsCheckedProperty)?.UpdateSource();
            DispenserPort.GetBindingExpression(Selector.SelectedValueProperty)?.UpdateSource();
            IsConfiguredManually.GetBindingExpression(ToggleButton.IsCheckedProperty)?.UpdateSource();
            EnableModemReset.GetBindingExpression(ToggleButton.IsCheckedProperty)?.UpdateSource();
            NeedGetPhoneNumberFromOperator.GetBindingExpression(ToggleButton.IsCheckedProperty)?.UpdateSource();
            UsePrinterManager.GetBindingExpression(ToggleButton.IsCheckedProperty)?.UpdateSource();
            Printers.GetBindingExpression(ItemsControl.ItemsSourceProperty)?.UpdateSource();
            ActiveUiSkin.GetBindingExpression(Selector.SelectedValueProperty)?.UpdateSource();
            ActiveSettingAboveSkin.GetBindingExpression(Selector.SelectedValueProperty)?.UpdateSource();
            EncashCheckCount.GetBindingExpression(CountInputBox.CountProperty)?.UpdateSource();
            RebootTimeout.GetBindingExpression(CountInputBox.CountProperty)?.UpdateSource();
            NeedToFreezeServicesPage.GetBindingExpression(ToggleButton.IsCheckedProperty)?.UpdateSource();
            FreezeDuration.GetBindingExpression(CountInputBox.CountProperty)?.UpdateSource();
            MainDisplayResolution.GetBindingExpression(Selector.SelectedItemProperty)?.UpdateSource();

            UIDispatcher.ScreenContent = new ServiceMenuBase(TabControl.SelectedIndex);
            UIDispatcher.ShowTextMessageBox("Налаштування відновлено", 3, withTimeOut: false, centralized: true);
        }

        /// <summary>
        /// Called each time the page loads. It clears the encashed mark before deciding whether the
        /// Encash tab is usable. Settings stay editable for a system user, a terminal without a
        /// certificate, or a database with no service users.
        /// </summary>
        protected override void OnPageLoaded()
        {
            _isEncashed = false;
            EncashTabItem.IsEnabled = GetEnableButtonEncash();
            SettingsTabItem.IsEnabled = ServiceMenuContext.Instance.IsSystemUser
                || Garvifen.Terminal.Modules.Certificates.GetTerminalCertificate() == null
                || DBContext.UserManager.ServiceUsersCount == 0;
            FillControls();
            FillDeviceControls();

            Logger.Info("Loaded page => ServiceMenuBase");
        }

        /// <summary>
        /// Disables the validator and detaches every handler that TabControl_SelectionChanged
        /// attached. It then handles pending bills, releases the copy worker, detaches the barcode
        /// handlers and sends to-dos in the background. Errors in these steps are logged and do not
        /// stop the settings save that follows.
        /// </summary>
        protected override void OnPageUnloaded()
        {
            try
            {
                //Выключаем валидатор.
                DisableValidator();

                if (validator != null)
                {
                    validator.AcceptingBill -= ValidatorOnAcceptingBill;
                    validator.BillJammed -= ValidatorOnBillJammed;
                    validator.BillReturned -= ValidatorOnBillReturned;
                    validator.Busy -= ValidatorOnBusy;
                    validator.CassetteFull -= ValidatorOnCassetteFull;
                    validator.CassetteRemoved -= ValidatorOnCassetteRemoved;
                    validator.Cheated -= ValidatorOnCheated;
                    validator.Disabled -= ValidatorOnDisabled;
                    validator.EscrowBill -= ValidatorOnEscrowBill;
                    validator.Failure -= ValidatorOnFailure;
                    validator.HoldingBill -= ValidatorOnHoldingBill;
                    validator.Idling -= ValidatorOnIdling;
                    validator.Initializing -= ValidatorOnInitializing;
                    validator.Pause -= ValidatorOnPause;
                    validator.RejectingBill -= ValidatorOnRejectingBill;
                    validator.ReturningBill -= ValidatorOnReturningBill;
                    validator.SmartEmptied -= ValidatorOnSmartEmptied;
                    validator.SmartEmptying -= ValidatorOnSmartEmptying;
                    validator.BillTransferedToStacker -= OnBillTransferedToStacker;
                    validator.ErrorDuringPayout -= OnErrorDuringPayout;
                    validator.HopperJammed -= ValidatorHopperJammed;
                    validator.VlaidatorBlocked -= VlaidatorBlocked;
                }

                ModuleContext.PaymentsReceiver.TryInstallNewCassette(); // обрабатываем купюры, если изменили время в сервисном меню

                worker.Dispose();
                worker = null;

                BarcodeHelper.BarcodeReader.StatusChanged -= BarcodeReaderStatusChanged;
                BarcodeHelper.BarcodeReader.BarcodeRead -= BarcodeRead;
                Run.OnBackgroundThread(() => { ModuleContext.ToDoManager.SendToDosToServer(); });
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
            }

            SaveSetting();
            base.OnPageUnloaded();
        }

        /// <summary>
        /// An open cassette id leads to encashment without an image callback and not in partial
        /// mode. The cassette-less flag comes from kiosk data. Otherwise only the check is printed.
        /// </summary>
        protected override void DialogAccept(object sender)
        {
            if (PaymentContext.LastOpenCassetteId != 0)
            {
                // Так как для покупюрников формирование чека инкассации уже было выполнено ранее при первой обработке старых купюр из кассеты
                // (при инициализации покупюрника)
                // чек инкассации сейчас повторно формироваться не должен
                ModuleContext.EncashmentManager.PerformEncash(ServiceMenuContext.Instance.UserID,
                        ServiceMenuContext.Instance.UserName,
                        ServiceMenuContext.Instance.UserLogin,
                        DBContext.KioskData.CanBeEncashedWithoutCassette,
                        true,
                        false,
                        null);
                return;
            }

            ModuleContext.EncashmentManager.PrintEncashCheck(ServiceMenuContext.Instance.UserID,
                                                             ServiceMenuContext.Instance.UserName,
                                                             ServiceMenuContext.Instance.UserLogin);
        }

        /// <summary>
        /// Restarts the screensaver timer and shows the scanned data and its barcode type.
        /// </summary>
        protected override void BarcodeRead(object sender, BarcodeReadEventArgs e)
        {
            //запускаем таймер скринсейвера
            UIDispatcher.StartTimer();

            var msg = "Зчитано Barcode: " + e.Data + ", тип: " + e.BarcodeType + ".";
            Logger.Info(msg);

            BarcodeReaderResult = msg;
        }

        /// <summary>
        /// Logs the old and new status and shows the new one.
        /// </summary>
        protected override void BarcodeReaderStatusChanged(object sender, BarcodeReaderStatusChanged e)
        {
            Logger.Info($"Змінено статус barcode reader: {e.DeviceStatus}, попередній статус: {e.OldValue}.");
            BarcodeReaderStatus = $"Статус: {e.DeviceStatus}";
        }

        #region log

        /// <summary>
        /// Returns false when another read is running, the file is missing or anything throws, and
        /// true otherwise. The file is opened with FileShare.ReadWrite, so the logger can keep
        /// writing. Reading starts at currentOffset, and the offset moves to the end before
        /// parsing. Each timestamp match becomes one entry appended to dataSource.
        /// </summary>
        public bool Read()
        {
            if (Monitor.TryEnter(locker))
            {
                try
                {
                    if (!File.Exists(Path))
                    {
                        return false;
                    }

                    try
                    {
                        string newLines;

                        using (var s = new FileStream(Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            using (var r = new StreamReader(s, Encoding.UTF8))
                            {
                                // The position is set before the reader's first read, so the
                                // reader's buffer starts at the saved offset.
                                r.BaseStream.Position = currentOffset;
                                newLines = r.ReadToEnd();

                                currentOffset = r.BaseStream.Position;
                            }
                        }

                        if (string.IsNullOrEmpty(newLines))
                        {
                            return true;
                        }

                        // Matches the timestamp format that ParseValue expects at the start of
                        // each record.
                        var matches = Regex.Matches(newLines, @"\d{4}-\d\d-\d\d \d\d:\d\d:\d\d,\d{3}");
                        for (int i = 0; i < matches.Count; i++)
                        {
                            var log = ParseValue(matches[i], newLines);
                            dataSource.Add(log);
                        }

                        UpdateItemSource();

                        return true;
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
                finally
                {
                    Monitor.Exit(locker);
                }
            }

            return false;
        }

        #endregion

        private void PrinterType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Acts only on a real change of type, when both an added and a removed item exist. The
            // first selection set by binding has no removed item and does not overwrite stored
            // sizes.
            if (e.AddedItems.Count > 0 && e.RemovedItems.Count > 0)
            {
                var selected = (PrinterType)Enum.Parse(typeof(PrinterType), e.AddedItems[0].ToString());
                if (Printers.SelectedItem is PrinterTypeSettings settings)
                {
                    // Each of these two printer types gets preset character size and margins: 7
                    // and 5/5, or 14 and 5/5.
                    if (selected == PrinterType.Katavia)
                    {
                        settings.CharSize = 7;
                        settings.PrinterMarginLeft = 5;
                        settings.PrinterMarginRight = 5;
                    }

                    if (selected == PrinterType.EPSON)
                    {
                        settings.CharSize = 14;
                        settings.PrinterMarginLeft = 5;
                        settings.PrinterMarginRight = 5;
                    }
                }
            }
        }

        /// <summary>
        /// A POS type outside the Ethernet-capable list is forced back to a Serial connection.
        /// </summary>
        private void PosType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_posWithEthConnection.Contains(ModuleContext.SettingsManager.Settings.DeviceSettings.PosType))
            {
                ModuleContext.SettingsManager.Settings.DeviceSettings.PosConnectionType = ConnectionType.Serial.ToString();
            }
        }

        /// <summary>
        /// Static lists used as item sources for the POS type and connection type selectors.
        /// </summary>
        public static List<string> PosList { get; } = new List<string> { PaymentMethod.POSTerminalEVM.ToString(), PaymentMethod.POSTerminalMT830.ToString(), PaymentMethod.POSTerminalVeriFone.ToString() };

        public static List<string> PosConnectionTypeList { get; } = new List<string> { ConnectionType.Serial.ToString(), ConnectionType.Ethernet.ToString() };

        /// <summary>
        /// Writes to the database only when the choice differs from the session value, and keeps
        /// the session context in step.
        /// </summary>
        private void EmailAutoSend_Checked(object sender, RoutedEventArgs e)
        {
            if (EmailAutoSend.IsChecked.HasValue)
            {
                if (EmailAutoSend.IsChecked.Value != ServiceMenuContext.Instance.NeedToSendEncashmentCheckToEmail)
                {
                    ServiceMenuContext.Instance.NeedToSendEncashmentCheckToEmail = EmailAutoSend.IsChecked.Value;
                    DBContext.UserManager.UpdateNeedToSendEncashmentCheckToEmailByUserId(ServiceMenuContext.Instance.UserID, ServiceMenuContext.Instance.NeedToSendEncashmentCheckToEmail);
                }
            }
        }

        /// <summary>
        /// Marshals to the UI thread, so callers on background threads can use it. Error hints are
        /// red, others green.
        /// </summary>
        private void ShowStackerMessage(string message, bool isError = false)
        {
            Run.OnUiThread(null, () =>
            {
                StackerMessage.Text = message;
                StackerMessage.Foreground = isError ? Brushes.Red : Brushes.Green;
            });
        }

        /// <summary>
        /// Refreshes model and serial when the barcode reader is turned on.
        /// </summary>
        private void UseBarcodeReaderChecked(object sender, RoutedEventArgs e)
        {
            if (BarcodeHelper.UseBarcodeReader())
            {
                BarcodeReaderDeviceInfo = BarcodeHelper.BarcodeReader?.GetModel();
                BarcodeReaderSerial = BarcodeHelper.BarcodeReader?.GetSerial() ?? "";
            }
        }

        /// <summary>
        /// Works only with a found reader. The checkbox name selects which symbology group to
        /// change, and the value is read from the settings, not from the checkbox.
        /// </summary>
        private void BarcodeSettingsChanged(object sender, RoutedEventArgs e)
        {
            if (BarcodeHelper.BarcodeReader?.ІsFound != true)
            {
                return;
            }

            var settings = ModuleContext.SettingsManager.Settings.BarcodeReaderSettings;
            var name = (sender as CheckBox)?.Name;
            switch (name)
            {
                case nameof(Enable1DSymbologies):
                    BarcodeHelper.BarcodeReader?.Enable1DSymbologies(settings.Enable1DSymbologies);
                    break;
                case nameof(Enable2DSymbologies):
                    BarcodeHelper.BarcodeReader?.Enable2DSymbologies(settings.Enable2DSymbologies);
                    break;
            }
        }

        /// <summary>
        /// Idempotent: if the timer is already running it returns. Otherwise it clears the status
        /// on the UI thread and attaches the Tick handler just before starting, so Start and Stop
        /// keep exactly one handler attached.
        /// </summary>
        private void RunEncashWaiter()
        {
            lock (_encashWaiterLock)
            {
                if (_encashWaiterTimer.IsEnabled == true)
                {
                    return;
                }
                Run.OnUiThread(null, () =>
                {
                    EncashmentStatus.Text = string.Empty;
                    EncashmentStatus.Foreground = Brushes.DarkOrange;
                    EncashmentStatus.HorizontalAlignment = HorizontalAlignment.Left;
                });
                _encashWaiterTimer.Tick += EncashWaiterTimer_Tick;
                _encashWaiterTimer.Start();
            }
        }

        /// <summary>
        /// Shows the message followed by 0, 1, 2 or 3 dots, then starts over. For example,
        /// _dotIndex 3 shows three dots and wraps back to 0.
        /// </summary>
        private void EncashWaiterTimer_Tick(object sender, EventArgs e)
        {
            string dots = new string('.', _dotIndex);
            EncashmentStatus.Text = _encashMsg + dots;
            _dotIndex = (_dotIndex + 1) % (MaxDots + 1);
        }

        /// <summary>
        /// Does nothing if the timer is not running. Otherwise it detaches the handler, stops the
        /// timer and centres the final status text.
        /// </summary>
        private void StopEncashWaiter()
        {
            lock (_encashWaiterLock)
            {
                if (_encashWaiterTimer.IsEnabled == false)
                {
                    return;
                }
                _encashWaiterTimer.Tick -= EncashWaiterTimer_Tick;
                _encashWaiterTimer.Stop();
                Run.OnUiThread(null, () =>
                {
                    EncashmentStatus.HorizontalAlignment = HorizontalAlignment.Center;
                });
            }
        }

        /// <summary>
        /// Disables the button while to-dos load in the background and enables it again on the UI
        /// thread.
        /// </summary>
        private void ReceiveToDo_Click(object sender, RoutedEventArgs e)
        {
            ReceiveToDo.IsEnabled = false;
            Run.OnBackgroundThread(() =>
            {
                ModuleContext.ToDoManager.LoadToDos();
                Run.OnUiThread(null, () =>
                {
                    ReceiveToDo.IsEnabled = true;
                });
            });
        }

        #region Exit
        /// <summary>
        /// Without the confirmation setting it exits at once. With it, confirm and dialog timeout
        /// both exit, and cancel has no callback. The event is marked handled so the Exit tab is
        /// not selected.
        /// </summary>
        private void ExitTabItem_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!ModuleContext.SettingsManager.Settings.ServiceMenuSettings.UsePopUpForConfirmExitFromServiceMenu)
            {
                TimerTimeout();
                return;
            }
            UIDispatcher.ShowDialogWindowMessageBox("Бажаєте вийти з сервісного меню?", 7, true, true,
                                                    () =>
                                                    {
                                                        Logger.Info("Вихід з сервісного меню.");
                                                        TimerTimeout();
                                                    },
                                                    null,
                                                    () =>
                                                    {
                                                        Logger.Info("Вихід з сервісного меню (не отримано підтвердження виходу).");
                                                        TimerTimeout();
                                                    },
                                                    true);

            e.Handled = true;
        }
        #endregion

        private void ATCommadCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Disables the button, then sends the selected AT command to the first modem in the
        /// background. The request and response are appended to the console. With no command
        /// selected, the console is replaced by a hint. finally always enables the button again.
        /// </summary>
        private void SendATCommand_Click(object sender, RoutedEventArgs e)
        {
            SendATCommandBtn.IsEnabled = false;
            Run.OnBackgroundThread(() =>
                                {
                                    try
                                    {
                                        if (SelectedATCommad != null)
                                        {
                                            var modem = ConnectionManager.Modems?.FirstOrDefault();
                                            if (modem != null)
                                            {
                                                modem.SafeRunCommand(md =>
                                                                    {
                                                                        string msg = $"Відправка {SelectedATCommad}.";
                                                                        Logger.Info(msg);
                                                                        PrintConsoleATCommad(msg + Environment.NewLine);

                                                                        if (md.SendCommand(SelectedATCommad, out var result))
                                                                        {
                                                                            Logger.Info("Відправка АТ команда виконана успішно результат: " + result + ".");
                                                                        }
                                                                        else
                                                                        {
                                                                            Logger.Info("Відправка АТ команда НЕ виконана, результат: " + result + ".");
                                                                        }

                                                                        PrintConsoleATCommad("Результат: " + result + Environment.NewLine);
                                                                    });
                                            }
                                            else
                                            {
                                                PrintConsoleATCommad("Не знайдено модем для відправки команди. " + Environment.NewLine);
                                            }
                                        }
                                        else
                                        {
                                            PrintConsoleATCommad("Не обрано AT команду для відправки.", false);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.Error(ex);
                                    }
                                    finally
                                    {
                                        Run.InvokeOnUiThread(null, () =>
                                        {
                                            SendATCommandBtn.IsEnabled = true;
                                        });
                                    }
                                }, 2);
        }

        /// <summary>
        /// Refreshes SIM data on the first modem in the background. Afterwards the button is
        /// enabled only if modems still exist.
        /// </summary>
        private void RefreshSim_Click(object sender, RoutedEventArgs e)
        {
            RefreshSimBtn.IsEnabled = false;
            Run.OnBackgroundThread(() =>
                                {
                                    try
                                    {
                                        var modem = ConnectionManager.Modems?.FirstOrDefault();
                                        if (modem == null)
                                        {
                                            PrintConsoleATCommad("Не знайдено модем для оновлення даних SIM. " + Environment.NewLine);
                                            return;
                                        }
                                        PrintConsoleATCommad("Оновлення даних SIM..." + Environment.NewLine);
                                        bool result = modem.RefreshSimInfo(out var msg);
                                        PrintConsoleATCommad((result ? "Готово" : "Помилка") + ": " + msg + Environment.NewLine);
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.Error(ex);
                                    }
                                    finally
                                    {
                                        Run.InvokeOnUiThread(null, () =>
                                        {
                                            RefreshSimBtn.IsEnabled = ModuleContext.ConnectionManager.Modems?.Any() == true;
                                        });
                                    }
                                }, 2);
        }

        /// <summary>
        /// Marshals to the UI thread, then appends the text or replaces the whole console, and
        /// scrolls to the bottom.
        /// </summary>
        private void PrintConsoleATCommad(string text, bool appendLine = true)
        {
            Run.InvokeOnUiThread(null, () =>
                                {
                                    if (appendLine)
                                        ConsoleATCommad.Text += text;
                                    else
                                        ConsoleATCommad.Text = text;

                                    ScrollConsoleATCommad.ScrollToBottom();
                                });
        }

        /// <summary>
        /// Sets the page's Timeout on the UI thread, because the callers run in the background or
        /// in validator events.
        /// </summary>
        private void SetTimeout(int timeout)
        {
            Run.InvokeOnUiThread(Dispatcher, () => Timeout = timeout);
        }

        /// <summary>
        /// Logs each denomination moved by the last payout operation and the total. For example, 3
        /// × 100 and 2 × 200 give 700. The currency is taken from the first entry. Errors are
        /// logged.
        /// </summary>
        private void LogCashboxPayoutOperationData()
        {
            try
            {
                if (validator != null)
                {
                    var moveResult = validator.CashboxPayoutOperationData();
                    foreach (BillsInfo bi in moveResult)
                    {
                        Logger.Info($"{bi.Denomination} {bi.Currency} - {bi.BillsCount} шт.");
                    }

                    Logger.Info($"Загальна сума переміщення {moveResult.Sum(x => x.Denomination * x.BillsCount)} {moveResult.FirstOrDefault().Currency}");
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Sets the flag under the same lock that ValidatorOnSmartEmptied uses to check and clear
        /// it.
        /// </summary>
        private void SetInProcessOfMovingBills(bool value)
        {
            lock (_smartEmptiedLocker)
            {
                _inProcessOfMovingBills = value;
            }
        }

        /// <summary>
        /// Update starts only on confirmation. Decline and timeout just close the dialog. The
        /// user's name and login go into the log.
        /// </summary>
        private void UpdateSoftwareClick(object sender, RoutedEventArgs e)
        {
            Logger.Info("Відображення вікна підтвердження оновлення ПЗ.");
            string encName = ServiceMenuContext.Instance?.UserName + " (" + ServiceMenuContext.Instance?.UserLogin + ")";
            UIDispatcher.ShowDialogWindowMessageBox("Ви дійсно бажаєте оновити програмне забезпечення?",
                                                    BanknoteMoveIntervalMinutes,
                                                    false,
                                                    true,
                                                    () =>
                                                    {
                                                        Logger.Info($"Користувач {encName} підтвердив оновлення ПЗ.");
                                                        UIDispatcher.CloseDialogWindow();
                                                        UpdateSoftware();
                                                    },
                                                    () =>
                                                    {
                                                        Logger.Info($"Користувач {encName} відхилив оновлення ПЗ.");
                                                        UIDispatcher.CloseDialogWindow();
                                                    },
                                                    () =>
                                                    {
                                                        Logger.Info("Оновлення ПЗ не підтверджено вихід по таймауту.");
                                                        UIDispatcher.CloseDialogWindow();
                                                    },
                                                    true);
        }

        /// <summary>
        /// The button stays disabled while the updater runs in the background, and each progress
        /// message goes to the network adapters console. finally enables the button again even when
        /// the update throws.
        /// </summary>
        private void UpdateSoftware()
        {
            UpdateSoftwareBtn.IsEnabled = false;
            Logger.Info("Оновлення ПЗ із сервісного меню...");
            var updater = new SoftwareUpdater();
            Run.OnBackgroundThread(() =>
                                {
                                    try
                                    {
                                        PrintUpdateSoftwareInfo(Environment.NewLine);

                                        updater.UpdateSoftware(PrintUpdateSoftwareInfo);
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.Error(ex);
                                    }
                                    finally
                                    {
                                        Run.InvokeOnUiThread(null, () => { UpdateSoftwareBtn.IsEnabled = true; });
                                    }

                                    Logger.Info("Оновлення ПЗ із сервісного меню завершено");
                                });
        }

        /// <summary>
        /// Forwards updater output to the console of the network adapters component.
        /// </summary>
        private void PrintUpdateSoftwareInfo(string message)
        {
            NetworkAdaptersComponent.PrintConsole(message);
        }
    }
}
#pragma warning restore 1591
