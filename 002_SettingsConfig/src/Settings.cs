/*
 * Holds the application's configuration as one serializable object: scalar options with defaults,
 * plus one object per section, each created up front so none is null on a fresh instance. Most
 * setters skip the assignment when the new value matches and otherwise raise PropertyChanged with
 * the property name, so listeners hear only real replacements. Version is a per-instance value,
 * while the static CurrentVersion is shared by all instances and starts at 38.
 */
using System;
using System.ComponentModel;
using SettingsConfig.Sections;
using SettingsConfig.Annotations;

namespace SettingsConfig
{
    [Serializable]
    public class Settings : INotifyPropertyChanged
    {
        /// <summary>
        /// Auto-property with no change event; nothing in this class ties it to CurrentVersion.
        /// </summary>
        public int Version { get; set; }

        /// <summary>
        /// Reads and writes the static _currentVersion, so a change applies to every instance at
        /// once rather than to one object's fields.
        /// </summary>
        public static int CurrentVersion
        {
            get { return _currentVersion; }
            set { _currentVersion = value; }
        }

        /// <summary>
        /// Auto-property, so assigning it raises no PropertyChanged.
        /// </summary>
        public DateTime LastDbVacuum { get; set; }

        /// <summary>
        /// Default of 5 for new instances.
        /// </summary>
        private int _notSendPaymentsLimit = 5;

        public int NotSendPaymentsLimit
        {
            get { return _notSendPaymentsLimit; }
            set
            {
                // The guard keeps a repeated assignment of the same number from raising an event;
                // for example, setting 5 on a fresh instance notifies nobody.
                if (_notSendPaymentsLimit == value) return;
                _notSendPaymentsLimit = value;
                NotifyPropertyChanged(nameof(NotSendPaymentsLimit));
            }
        }

        private bool _allowOfflinePayments;
        public bool AllowOfflinePayments
        {
            get { return _allowOfflinePayments; }
            set
            {
                if (_allowOfflinePayments == value) return;
                _allowOfflinePayments = value;
                NotifyPropertyChanged(nameof(AllowOfflinePayments));
            }
        }

        private bool _syncTimeOnEncashment;
        public bool SyncTimeOnEncashment
        {
            get { return _syncTimeOnEncashment; }
            set
            {
                if (_syncTimeOnEncashment == value) return;
                _syncTimeOnEncashment = value;
                NotifyPropertyChanged(nameof(SyncTimeOnEncashment));
            }
        }

        /// <summary>
        /// Default of 5000 pages.
        /// </summary>
        private int _dbCachePages = 5000;
        public int DbCachePages
        {
            get
            {
                return _dbCachePages;
            }
            // No equality check and no PropertyChanged here, so listeners are not told when this
            // value changes.
            set
            {
                _dbCachePages = value;
            }
        }

        /// <summary>
        /// Default list of two executable names.
        /// </summary>
        private string[] _autorunItems = new[]
        {
            "EloDkMon.exe",
            "EloPCap_Driver.exe",
        };
        public string[] AutorunItems
        {
            get { return _autorunItems; }
            set
            {
                // Compares array references, not contents: a new array holding identical names
                // still raises the event, while editing an element in place raises none.
                if (_autorunItems == value) return;
                _autorunItems = value;
                NotifyPropertyChanged(nameof(AutorunItems));
            }
        }

        private NetworkSettings _networkSettings = new NetworkSettings();

        public NetworkSettings NetworkSettings
        {
            get { return _networkSettings; }
            set
            {
                // Casting to object forces a reference comparison, so even an equal-looking new
                // NetworkSettings counts as a change; edits made inside the current section object
                // raise nothing here.
                if ((object)_networkSettings == value) return;
                _networkSettings = value;
                NotifyPropertyChanged(nameof(NetworkSettings));
            }
        }

        private PrintersSettings _printersSettings = new PrintersSettings();

        public PrintersSettings PrintersSettings
        {
            get { return _printersSettings; }
            set
            {
                if ((object)_printersSettings == value) return;
                _printersSettings = value;
                NotifyPropertyChanged(nameof(PrintersSettings));
            }
        }

        private UISettings _uiSettings = new UISettings();

        public UISettings UISettings
        {
            get { return _uiSettings; }
            set
            {
                if ((object)_uiSettings == value) return;
                _uiSettings = value;
                NotifyPropertyChanged(nameof(UISettings));
            }
        }

        private ValidatorSettings _validatorSettings = new ValidatorSettings();

        public ValidatorSettings ValidatorSettings
        {
            get { return _validatorSettings; }
            set
            {
                if ((object)_validatorSettings == value) return;
                _validatorSettings = value;
                NotifyPropertyChanged(nameof(ValidatorSettings));
            }
        }

        private SystemEventSettings _systemTaskSettings = new SystemEventSettings();

        public SystemEventSettings SystemTaskSettings
        {
            get { return _systemTaskSettings; }
            set
            {
                // Listeners receive the property name SystemTaskSettings, not the
                // SystemEventSettings type name.
                if ((object)_systemTaskSettings == value) return;
                _systemTaskSettings = value;
                NotifyPropertyChanged(nameof(SystemTaskSettings));
            }
        }


        private ImageCacheSettings _imageCacheSettings = new ImageCacheSettings();
        public ImageCacheSettings ImageCacheSettings
        {
            get { return _imageCacheSettings; }
            set
            {
                // Unlike the object cast used above, static Equals is true for the same reference
                // or for both null, and otherwise defers to value.Equals. A section type that
                // overrides equality can therefore suppress the event when an equal replacement is
                // assigned.
                if (Equals(value, _imageCacheSettings)) return;
                _imageCacheSettings = value;
                NotifyPropertyChanged(nameof(ImageCacheSettings));
            }
        }

        private LoggerSettings _loggerSettings = new LoggerSettings();
        public LoggerSettings LoggerSettings
        {
            get { return _loggerSettings; }
            set
            {
                if (Equals(value, _loggerSettings)) return;
                _loggerSettings = value;
                NotifyPropertyChanged(nameof(LoggerSettings));
            }
        }
        
        private DeviceSettings _deviceSettings = new DeviceSettings();
        public DeviceSettings DeviceSettings
        {
            get { return _deviceSettings; }
            set
            {
                if (Equals(value, _deviceSettings)) return;
                _deviceSettings = value;
                NotifyPropertyChanged(nameof(DeviceSettings));
            }
        }

        private PaymentsSettings _paymentsSettings = new PaymentsSettings();
        public PaymentsSettings PaymentsSettings
        {
            get { return _paymentsSettings; }
            set
            {
                if (Equals(value, _paymentsSettings)) return;
                _paymentsSettings = value;
                NotifyPropertyChanged(nameof(PaymentsSettings));
            }
        }

        private StatisticsSettings _statisticsSettings = new StatisticsSettings();
        public StatisticsSettings StatisticsSettings
        {
            get { return _statisticsSettings; }
            set
            {
                if (Equals(value, _statisticsSettings)) return;
                _statisticsSettings = value;
                NotifyPropertyChanged(nameof(StatisticsSettings));
            }
        }

        private BarcodeReaderSettings _barcodeReaderSettings = new BarcodeReaderSettings();
        public BarcodeReaderSettings BarcodeReaderSettings
        {
            get { return _barcodeReaderSettings; }
            set
            {
                if (Equals(value, _barcodeReaderSettings)) return;
                _barcodeReaderSettings = value;
                NotifyPropertyChanged(nameof(BarcodeReaderSettings));
            }
        }
        
        private ServiceMenuSettings _serviceMenuSettings = new ServiceMenuSettings();
        public ServiceMenuSettings ServiceMenuSettings
        {
            get { return _serviceMenuSettings; }
            set
            {
                if (Equals(value, _serviceMenuSettings)) return;
                _serviceMenuSettings = value;
                NotifyPropertyChanged(nameof(ServiceMenuSettings));
            }
        }

        /// <summary>
        /// Initial value behind CurrentVersion; being static, it is shared by every instance.
        /// </summary>
        private static int _currentVersion = 38;
        
        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        private void NotifyPropertyChanged(string name)
        {
            // The null-conditional call reads the handler once, so when no listener is attached
            // nothing is raised and no exception occurs.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
