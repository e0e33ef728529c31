/*
 * Static, assembly-internal registry of the kiosk's modules: payment and cash devices, readers,
 * settings and storage, caches, UI, language, validation, statistics and cryptography. Most
 * properties resolve their type from DependencyManager on first read and cache it in a matching
 * static field, so callers share one object per type. A few members differ: the cash validator is
 * re-resolved on every read, Settings substitutes a default object when no manager is available,
 * AllVariables passes through the client service context, and the connection watcher is
 * constructed directly. No locking guards the first read.
 */
using Dispatcher.Helpers;
using Interfaces;
using Interfaces.BarcodeReader;
using Interfaces.CashValidator;
using Interfaces.Certificates;
using Interfaces.ClientService;
using Interfaces.ClientService.Data;
using Interfaces.DB;
using Interfaces.Device.Readers.Nfc;
using Interfaces.KioskToDo;
using Interfaces.Language;
using Interfaces.Modules;
using Interfaces.PaymentReceiver;
using Interfaces.Repository;
using Interfaces.RequisitesValidation;
using Interfaces.Statistic;
using Interfaces.UI;
using LocalStorage;
using SettingsConfig;
using Utilities;

namespace Dispatcher.Context
{
    internal static class ModuleContext
    {
        /// <summary>
        /// Backing caches for the lazy properties. A field remains null until its property is read,
        /// and resolution is retried while the resolver keeps returning null.
        /// </summary>
        private static IConnectionManager _connectionManager;
        private static IRemoteController _remoteController;
        private static IPaymentsReceiver _paymentsReceiver;
        private static IEncashmentManager _encashmentManager;
        private static INfcReader _nfcReader;
        private static IBarcodeReader _barcodeReader;
        private static SettingsManager _settingsManager;
        private static StorageManager _storageManager;
        private static IServicesCacheManager _servicesCacheManager; 
        private static ICertificateManager _certificateManager;
        private static IToDoManager _toDoManager;
        private static IDBKioskDeviceManager _dBKioskDeviceManager;
        private static IClientServiceManager _clientServiceManager;
        private static IUIManager _uiManager;
        private static IServiceDictionary _serviceDictionary;
        private static IClientServiceContext _clientServiceContext; 
        private static ICachedImageRepository _cachedImageRepository;
        private static IZalletiaImageRepository _zalletiaImageRepository;
        private static ILanguageContext _languageContext;
        private static IRequisitesValidator _requisitesValidator;
        private static ConnectionBrokenWatcher _connectionBrokenWatcher;
        private static IStatisticAccounter _statisticAccounter;
        private static ICryptoSystem _cryptoSystem;
        private static IPaymentMethodTypeProvider _paymentMethodTypeProvider;

        /// <summary>
        /// Pattern repeated below: resolve on first read, store, then return the stored instance.
        /// For example, the first read of ConnectionManager calls Resolve and fills the field, and
        /// a second read skips the resolver.
        /// </summary>
        public static IConnectionManager ConnectionManager => _connectionManager ?? (_connectionManager = DependencyManager.Resolve<IConnectionManager>());
        public static IRemoteController RemoteController => _remoteController ?? (_remoteController = DependencyManager.Resolve<IRemoteController>());
        public static IPaymentsReceiver PaymentsReceiver => _paymentsReceiver ?? (_paymentsReceiver = DependencyManager.Resolve<IPaymentsReceiver>());
        public static IEncashmentManager EncashmentManager => _encashmentManager ?? (_encashmentManager = DependencyManager.Resolve<IEncashmentManager>());
        /// <summary>
        /// Not cached, unlike its neighbours. Every read resolves IPaymentsReceiver again and
        /// returns its Validator, bypassing the _paymentsReceiver field, so the result reflects
        /// whatever the container hands out at that moment.
        /// </summary>
        public static ICashValidator CashValidator => DependencyManager.Resolve<IPaymentsReceiver>().Validator;
        public static INfcReader NfcReader => _nfcReader ?? (_nfcReader = DependencyManager.Resolve<INfcReader>());
        public static IBarcodeReader BarcodeReader => _barcodeReader ?? (_barcodeReader = DependencyManager.Resolve<IBarcodeReader>());

        /// <summary>
        /// These two are resolved by concrete class rather than by interface, so the container must
        /// have the classes themselves registered.
        /// </summary>
        public static SettingsManager SettingsManager => _settingsManager ?? (_settingsManager = DependencyManager.Resolve<SettingsManager>());
        public static StorageManager StorageManager => _storageManager ?? (_storageManager = DependencyManager.Resolve<StorageManager>());
        public static IServicesCacheManager ServicesCacheManager => _servicesCacheManager ?? (_servicesCacheManager = DependencyManager.Resolve<IServicesCacheManager>());
        public static ICertificateManager CertificateManager => _certificateManager ?? (_certificateManager = DependencyManager.Resolve<ICertificateManager>());
        public static IToDoManager ToDoManager => _toDoManager ?? (_toDoManager = DependencyManager.Resolve<IToDoManager>());
        public static IDBKioskDeviceManager DBKioskDeviceManager => _dBKioskDeviceManager ?? (_dBKioskDeviceManager = DependencyManager.Resolve<IDBKioskDeviceManager>());
        
        /// <summary>
        /// Does not return null. When the settings manager cannot be resolved, a new default
        /// Settings is created on each read, so changes made to that object are gone on the next
        /// read.
        /// </summary>
        public static Settings Settings
        {
            get
            {
                var settingsManager = SettingsManager;
                return settingsManager == null ? new Settings() : settingsManager.Settings;
            }
        }

        public static IClientServiceContext ClientServiceContext => _clientServiceContext ?? (_clientServiceContext = DependencyManager.Resolve<IClientServiceContext>());
        public static IClientServiceManager ClientServiceManager => _clientServiceManager ?? (_clientServiceManager = DependencyManager.Resolve<IClientServiceManager>());
        /// <summary>
        /// Yields null instead of throwing when no client service context is available, so callers
        /// must check for null.
        /// </summary>
        public static IServiceVariableProxy AllVariables => ClientServiceContext?.AllVariables;
        public static IUIManager UiManager => _uiManager ?? (_uiManager = DependencyManager.Resolve<IUIManager>());
        public static IServiceDictionary ServiceDictionary => _serviceDictionary ?? (_serviceDictionary = DependencyManager.Resolve<IServiceDictionary>());
        public static ICachedImageRepository CachedImageRepository => _cachedImageRepository ?? (_cachedImageRepository = DependencyManager.Resolve<ICachedImageRepository>());
        public static IZalletiaImageRepository ZalletiaImageRepository => _zalletiaImageRepository ?? (_zalletiaImageRepository = DependencyManager.Resolve<IZalletiaImageRepository>());
        public static ILanguageContext LanguageContext => _languageContext ?? (_languageContext = DependencyManager.Resolve<ILanguageContext>());
        public static IRequisitesValidator RequisitesValidator => _requisitesValidator ?? (_requisitesValidator = DependencyManager.Resolve<IRequisitesValidator>());
        /// <summary>
        /// Created with its parameterless constructor instead of being taken from the container, so
        /// it cannot be replaced through a DependencyManager registration.
        /// </summary>
        public static ConnectionBrokenWatcher ConnectionBrokenWatcher => _connectionBrokenWatcher ?? (_connectionBrokenWatcher = new ConnectionBrokenWatcher());
        public static IStatisticAccounter StatisticAccounter => _statisticAccounter ?? (_statisticAccounter = DependencyManager.Resolve<IStatisticAccounter>());
        public static ICryptoSystem CryptoSystem => _cryptoSystem ?? (_cryptoSystem = DependencyManager.Resolve<ICryptoSystem>());
        public static IPaymentMethodTypeProvider PaymentMethodTypeProvider => _paymentMethodTypeProvider ?? (_paymentMethodTypeProvider = DependencyManager.Resolve<IPaymentMethodTypeProvider>());
    }
}
