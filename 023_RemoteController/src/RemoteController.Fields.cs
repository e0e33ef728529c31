using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Garvifen.BusinessObjects.Kiosk;
using Interfaces;
using Interfaces.DB;
using Interfaces.Language;
using Interfaces.Modules;
using Interfaces.Network;
using Interfaces.Network.Loader;
using SettingsConfig;
using Utilities;

namespace RemoteController
{
    internal partial class RemoteController : IRemoteController, IInitializable
    {
        /// <summary>Bounds, in seconds, of the wait before the next connect after an error.</summary>
        private const int MinErrorPingFrequency = 10;
        private const int MaxErrorPingFrequency = 600;

        /// <summary>Seconds the watchdog installer is given to finish.</summary>
        private const int WaitingTime = 120;

        private const string CancelMessageDefault = "Виконання команди скасовано.";

        /// <summary>The command being executed; its result goes back to the server.</summary>
        private KioskCommand command;

        /// <summary>Maps the printer settings the server sends onto the local ones.</summary>
        private static readonly AutoMapper.IMapper PrinterTypeMapper;

        private bool isInitialized;
        private Thread controllerThread;
        private Thread statusSenderThread;
        private ManualResetEvent controllerEvent;
        private ManualResetEvent _pauseCommandExecutingEvent;
        private ManualResetEvent _shutdownCommandExecutingEvent;

        /// <summary>Set when a software update has finished, one way or another.</summary>
        private readonly ManualResetEvent UpdateEvent = new ManualResetEvent(true);
        private bool inUpdateProcess;
        private bool _updateCompletedSuccessfully;

        private readonly AsyncOperation asyncOperation;
        private readonly SendOrPostCallback enableReceivePaymentsCallback;
        private readonly SendOrPostCallback disableReceivePaymentsCallback;
        private readonly SendOrPostCallback kioskPropertiesUpdatedCallback;
        private readonly SendOrPostCallback playListUpdatedCallback;
        private readonly SendOrPostCallback servicesUpdatedCallback;
        private readonly SendOrPostCallback buttonsInfoUpdatedCallback;
        private readonly SendOrPostCallback usersUpdatedCallback;
        private readonly SendOrPostCallback languagesUpdatedCallback;
        private readonly SendOrPostCallback statisticsTypesCallback;
        private readonly SendOrPostCallback serviceParamsCallback;
        private readonly SendOrPostCallback skinUpdatedCallback;
        private readonly SendOrPostCallback uiResourcesUpdatedCallback;

        private IConnectionManager connectionManager;
        private static SettingsManager settingsManager;
        private SettingsConfig.Settings setting;
        private IDBSettingsConfig settingDbConfig;
        private IMultimediaDownloadManager _multimediaDownloadManager;
        private IDBCassetteManager cassetteManager;
        private IDBKioskData kioskData;
        private IDBServiceManager _dBServiceManager;
        private IWorkChecker _workChecker;
        private IDBKioskEventManager _eventManager;
        private IEncashmentManager _encashmentManager;
        private IDBTerminalDataProvider _dbTerminalDataProvider;
        private IDBKioskData _dbKioskPropertiesProvider;
        private IDBServiceManager _dbServiceManager;
        private Interfaces.Certificates.ICertificateManager _certificateManager;
        private Interfaces.PaymentReceiver.IPaymentsReceiver _paymentsReceiver;
        private IDBButtonsManager _buttonsManager;
        private ILanguageContext _languageContext;

        private bool serverAllowReceivePayments;
        private int _abortiveAttemptsCount;
        private DateTime _timeUpdateDate;
        private DateTime _touchTime;
        private bool _isShutdownWithTimeChanging;
        private bool _notFirstConnection;
        private bool _isFirstRunExecuteServerCommands = true;
        private bool _isExecutingServerCommands;

        private string _savedBalance;
        private string _savedCellData;
        private string _phoneNumber;
        private Task _posDataTask;

        private bool _needUpdateUsers;
        private bool _needUpdateKioskProperties;
        private bool _needUpdateAddressList;
        private bool _needUpdateServicesInfo;
        private bool _needUpdatePlayList;
        private bool _needUpdateSurveys;
        private bool _needUpdateDefLeng;
        private bool _needUpdateBillAcceptInfos;
        private bool _needUpdatePaymentMethods;
        private bool _needUpdateDetailsDictionary;
        private bool _needUpdateVirtualTokensBinsList;
        private DateTime? _nextUpdateVirtualTokensBinsList;
        private int? _updateFrequency;

        private HashSet<string> _kioskComparisonIgnoreList;
        private IEnumerable<int> _servicesInTechnicalBrake;
        private bool? _forceTransitionToServices;

        private string _cancelCommandMessage;
        private int _cancelStatusSentCommandId;
        private CancellationTokenSource _commandCts;
        private CancellationToken _commandToken = CancellationToken.None;

        private IDisposable _dotNetCodeRunner;
        private IDisposable _referenceManager;

        /// <summary>
        /// Fetches the verification pictures named by the server, stores them and downloads the
        /// files that are missing or damaged.
        /// </summary>
        public void DownloadVerificationMultimedia()
        {
            Logger.Info("Завантаження файлів верифікації з сервера...");
            using (var client = ConnectionManager.UpdatesService)
            {
                var notLoaded = DownloadServerMultimedia(client);
                Logger.Info($"Завантаження файлів верифікації завершено, не завантажено {notLoaded}.");
            }
        }
    }
}
