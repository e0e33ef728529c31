/*
 * Builds the application's Windsor container from a fixed sequence of installers, stores it in
 * DependencyManager.Container, and then drives module startup and shutdown. Register must run
 * before Initialize. Initialize resolves the objects that break dependency cycles, starts every
 * loader on a background task, initializes the IInitializable modules and then runs every service
 * check. The initialized modules are kept in a static array, which UnregisterAndUninitialize later
 * walks in reverse priority. A lite variant builds the same container without registering the UI
 * manager.
 */
namespace AppConfigurator
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using Castle.Core.Internal;
    using Castle.Windsor;

    using Interfaces;
    using Interfaces.Printers;
    using Interfaces.UI;

    using AppConfigurator.Installers;

    using log4net;

    using Printers.Other;

    using Utilities;

    using Castle.MicroKernel.Registration;

    using InitializeServicePriority = Garvifen.BusinessObjects.Enums.InitializePriority;

    /// <summary>
    /// Класс конфигуратор зависимостей.
    /// </summary>
    public static class DependencyConfigurator
    {
        /// <summary>
        /// Логгер.
        /// </summary>
		private static readonly ILog Logger = LogManager.GetLogger("AppConfigurator");

        /// <summary>
        /// Инициализируемые модули.
        /// </summary>
        private static IInitializable[] Initializables;

        /// <summary>
        /// Регистрация зависимостей.
        /// </summary>
        /// <param name="uiManager">Компонент графического интерфейса.</param>
        public static void Register(IUIManager uiManager)
        {
            // Delegates to RegisterDependencies, which replaces whatever container
            // DependencyManager.Container already holds.
            RegisterDependencies(uiManager);
        }

        /// <summary>
        /// Инициализация модулей.
        /// </summary>
        public static void Initialize()
        {
            // Runs before the loaders and initialization, so the cycle-breaking objects already
            // exist when other components resolve their dependencies.
            ReseolveAfterInstall(); // предварительное резолвилось пока более правильного решения нет

            // Not awaited: loaders run on a thread-pool thread while modules are initialized and
            // services checked, so a loader can't count on any module being initialized yet.
            Task.Factory.StartNew(RunLoaders);

            InitializeInner();
            // Service checks start only after InitializeInner returns, that is, after all modules
            // have been initialized.
            CheckServices();
        }

        public static void UnregisterAndUninitialize()
        {
            // Only uninitializes modules. The container in DependencyManager.Container is neither
            // replaced nor disposed here, and nothing happens if Initialize never ran.
            Deinitialize();
        }

        /// <summary>
        /// Инициализация модулей.
        /// </summary>
        private static void InitializeInner()
        {
            // Kept in a static field so Deinitialize can later walk the same set of modules.
            Initializables = DependencyManager.DependenciesOfType<IInitializable>().ToArray();

            // сначала выполняются инициализации с приоритетом, а потом без него
            Parallel.ForEach(Initializables
                                .Where(i => i.InitPriority != InitializeServicePriority.NotDefined)
                                .OrderBy(o => (int) o.InitPriority),
                                InitModule);
            
            // This sequential pass on the calling thread starts only after the Parallel.ForEach
            // above returns, which is after every prioritized module has finished.
            Initializables.Where(i => i.InitPriority == InitializeServicePriority.NotDefined).ForEach(InitModule);
        }

        /// <summary>
        /// Skips modules that already report IsInitialized, so one set up elsewhere is not
        /// initialized again.
        /// </summary>
        private static void InitModule(IInitializable initializer)
        {
            if (initializer.IsInitialized)
            {
                return;
            }

            Logger.DebugFormat("Инициализация модуля {0}", initializer);
            initializer.Initialize();
            Logger.DebugFormat("Модуль {0} инициализирован", initializer);
        }

        private static void Deinitialize()
        {
            // Initializables stays null until InitializeInner has run, so shutting down before
            // Initialize does nothing.
            if (Initializables == null)
            {
                return;
            }

            // Sorting by descending priority value reverses the startup ordering. Modules whose
            // priority is NotDefined are placed by that value's number, like any other.
            var orderedInitialzables = Initializables.OrderByDescending(o => (int)o.InitPriority);

            // Runs in parallel and returns only after every module has been handled. Modules that
            // do not report IsInitialized are left alone.
            Parallel.ForEach(orderedInitialzables,
                             initializer =>
                             {
                                 if (initializer.IsInitialized)
                                 {
                                     initializer.Uninitialize();
                                 }
                             });
        }

        /// <summary>
        /// Регистрация зависимостей.
        /// </summary>
        /// <param name="uiManager">Компонент графического интерфейса.</param>
        public static void RegisterDependencies(IUIManager uiManager)
        {
            try
            {
                // The container is assigned only after every installer has run, so if one throws,
                // DependencyManager.Container keeps its previous value. Installer order matters
                // when two installers register the same service, because Windsor makes the first
                // registration the default for unnamed requests; the database layer installs
                // first.
                DependencyManager.Container = new WindsorContainer()

                                              // БД-слой
                                              .Install(new DbLayerInstaller())
                                              .Install(new StorageInstaller())
                                              .Install(new SettingsInstaller())
                                              .Install(new PrintersInstaller())
                                              .Install(new ClientServiceInstaller())
                                              .Install(new RepositoryInstaller())
                                              .Install(new DictionaryInstaller())
                                              .Install(new CacheInstaller())
                                              .Install(new BLInstaller())
                                              .Install(new PaymentsReceiverInstaller())
                                              .Install(new ModulesInstaller())
                                              .Install(new SkinsInstaller())
                                              .Install(new SettingsAboveSkinInstaller())
                                              .Install(new LoadersInstaller())
                                              .Install(new PosInstaller())
                                              .Install(new BarcodeReaderInstaller())
                                              .Install(new DispenserInstaller())
                                              .Install(new CardReaderInstaller())
                                              .Install(new CoinAcceptorInstaller())
                                              .Install(new DomainInstaller())

                                              // для проверки устройств при старте
                                              // и открытия входной двери
                                              .Install(new AfterStartTasksInstaller())
                                              .Install(new PipesServerManagerInstaller())
                                              .Register(Component.For<IUIManager>()
                                                                .Instance(uiManager));
            }
            catch (Exception ex)
            {
                // Logs and rethrows with throw; so the caller still sees the original exception
                // and its stack trace.
                Logger.Error(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Runs the same installer chain as RegisterDependencies but registers no IUIManager
        /// instance, so any component that requires IUIManager can't be resolved from this
        /// container.
        /// </summary>
        public static void RegisterLiteDependencies()
        {
            try
            {
                DependencyManager.Container = new WindsorContainer()

                                              // БД-слой
                                              .Install(new DbLayerInstaller())
                                              .Install(new StorageInstaller())
                                              .Install(new SettingsInstaller())
                                              .Install(new PrintersInstaller())
                                              .Install(new ClientServiceInstaller())
                                              .Install(new RepositoryInstaller())
                                              .Install(new DictionaryInstaller())
                                              .Install(new CacheInstaller())
                                              .Install(new BLInstaller())
                                              .Install(new PaymentsReceiverInstaller())
                                              .Install(new ModulesInstaller())
                                              .Install(new SkinsInstaller())
                                              .Install(new SettingsAboveSkinInstaller())
                                              .Install(new LoadersInstaller())
                                              .Install(new PosInstaller())
                                              .Install(new BarcodeReaderInstaller())
                                              .Install(new DispenserInstaller())
                                              .Install(new CardReaderInstaller())
                                              .Install(new CoinAcceptorInstaller())
                                              .Install(new DomainInstaller())

                                              // для проверки устройств при старте
                                              // и открытия входной двери
                                              .Install(new AfterStartTasksInstaller())
                                              .Install(new PipesServerManagerInstaller());
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Запуск загрузчиков.
        /// </summary>
        private static void RunLoaders()
        {
            // Each loader's Load runs in turn on the background task started by Initialize. An
            // exception from one Load stops the loaders after it.
            DependencyManager.DependenciesOfType<ILoader>().ForEach(l => l.Load());
        }

        /// <summary>
        /// Для разрывания циклических зависимостей: объекты резолвятся сами, позднее они будут
        /// найдены при резолвлении их зависимостей
        /// </summary>
        private static void ReseolveAfterInstall()
        {
            // ToList forces the sequence to be enumerated so every IReseolveAfterInstall component
            // gets created. The list itself is discarded.
            DependencyManager.DependenciesOfType<IReseolveAfterInstall>().ToList();
        }

        /// <summary>
        /// Проверка сервисов.
        /// </summary>
        private static void CheckServices()
        {
            // The query simply passes the checkers through. They run in parallel, and the call
            // returns once every CheckService has completed, so Initialize returns only after all
            // checks.
            Parallel.ForEach(
                from s in DependencyManager.DependenciesOfType<IServiceChecker>()
                select s,
                l => l.CheckService());
        }

        /// <summary>
        /// Класс предоставления информации о доступных принтерах.
        /// </summary>
        public class InstalledPrinterProvider : IInstalledPrinterProvider
        {
            /// <summary>
            /// Получить список доступных принтеров.
            /// </summary>
            public List<IInstalledPrinter> AvailablePrinters
            {
                // Calls InstalledPrinter.GetList on every read; nothing is cached here.
                get { return InstalledPrinter.GetList(); }
            }
        }
    }
}
