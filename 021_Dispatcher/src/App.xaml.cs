/*
 * Starts, runs and shuts down the terminal dispatcher application. Start sets up file logging, a
 * splash screen, dependencies and object mapping, then self-tests the certificate and database. It
 * then creates the main window, schedules a periodic restart check, cleans old data and records
 * hardware. Finally it subscribes handlers to connection, remote-control, payment, validator and
 * multimedia events, which mostly clear caches, reload services, languages or skins, or redirect
 * the UI. Stop runs on exit: it unsubscribes most handlers and stores the exit code for AfterStart
 * to read on the next launch. It then restarts the dispatcher, reboots or shuts down the machine,
 * depending on the exit reason.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Deployment.Application;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using AppConfigurator;
using AutoMapper;
using Dispatcher.Context;
using static Dispatcher.Context.ServiceContext;
using Dispatcher.Handlers;
using Dispatcher.Helpers;
using Dispatcher.Helpers.UI;
using Dispatcher.Timers;
using Dispatcher.Xaml;
using Dispatcher.Xaml.Generic.Mapper;
using Dispatcher.Xaml.Gioc.Models;
using Dispatcher.Xaml.MiddlewarePages.MapperProfile;
using Dispatcher.Xaml.PersonalArea.MapperProfile;
using Interfaces;
using Interfaces.CashValidator.Enums;
using Interfaces.DB;
using Interfaces.DB.Enums;
using Interfaces.Device;
using Interfaces.Event;
using Interfaces.Network.Enums;
using Interfaces.Network.Event;
using Interfaces.RequisitesValidation;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using Microsoft.Win32;
using Garvifen.Terminal.Modules;
using Repositories.Download;
using Utilities;

namespace Dispatcher
{
    /// <summary>
    /// Логика взаимодействия для App.xaml
    /// </summary>
    public partial class App
    {
        /// <summary>
        /// One named logger shared by every static and instance member. It writes to the file only
        /// after ConfigureLog4Net has run at the top of Start.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger("AppLogger");
        /// <summary>
        /// Gate for InstanceServicesUpdated. It is created signaled so the first update passes.
        /// WaitOne takes it and Set in that method's finally block returns it, so at most one
        /// services reload runs at a time.
        /// </summary>
        private static readonly AutoResetEvent ServicesUpdatedOperationResetEvent = new AutoResetEvent(true);

        /// <summary>
        /// Created on the first ConfigureRestartTimer call and reused after that. It only polls;
        /// the restart moment itself lives in NextRestartDate.
        /// </summary>
        private System.Timers.Timer _systemRestartTimer;
        /// <summary>
        /// Created at the end of Start and disposed in Stop.
        /// </summary>
        private UserActivityTimer _userActivityTimer;
        /// <summary>
        /// Loader window that ShowSplashScreen builds on its own STA thread when UseImage is false.
        /// CloseSplashScreen and PrintSplashScreenMessage reach it through its Dispatcher.
        /// </summary>
        private SplashScreenLoader ScreenLoader;
        /// <summary>
        /// Image splash used when UseImage is true. It is shown with autoClose set, and
        /// CloseSplashScreen does not touch it.
        /// </summary>
        private SplashScreen SplashScreen;
        /// <summary>
        /// Thread that owns ScreenLoader. It is joined for up to 10 seconds whenever its dispatcher
        /// is shut down.
        /// </summary>
        private Thread _screenLoaderThread;

        public App()
        {
            // Subscribed in the constructor so exceptions on any thread, including those during
            // Start, reach CurrentDomainUnhandledException.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainUnhandledException;
        }

        /// <summary>
        /// Fetched anew on every access. Here only ConfigureLog4Net reads it, to get the terminal
        /// id for the log file name.
        /// </summary>
        private static X509Certificate2 Certificate => Certificates.GetTerminalCertificate();

        protected override void OnStartup(StartupEventArgs e)
        {
            // Runs before base.OnStartup raises the Startup event, so the single-instance step
            // comes before any startup work.
            WpfSingleInstance.Make();
            base.OnStartup(e);
        }

        /// <summary>
        /// Chooses the splash style. It returns false, meaning the threaded loader window, only
        /// when physical memory exceeds 1900 MB and the text from GetOsInfo contains "7", "8", "10"
        /// or "11". Otherwise the image splash is used. Example: 4 GB on Windows 10 gives 4096 &gt;
        /// 1900 and a match on "10", so false. A failed WMI query gives 0 MB, so true.
        /// </summary>
        private bool UseImage
        {
            get
            {
                var totalTimeInMinutes = WmiQuery.ExecuteWmiQuery<ulong?>("Win32_ComputerSystem", "TotalPhysicalMemory");
                // WMI reports bytes; two divisions by 1024 give whole megabytes, e.g. 4294967296
                // becomes 4096.
                var totalMMemory = totalTimeInMinutes.HasValue ? totalTimeInMinutes.Value / 1024 / 1024 : 0;
                ulong totalPhysicalMemoryMb = (ulong) totalMMemory;

                var OsInfo = GetOsInfo();
                // Substring match on the string GetOsInfo builds. The empty string returned for an
                // unrecognised OS matches nothing.
                bool isOsSpecify = new[] { "7", "8", "10", "11"}.Any(OsInfo.Contains);

                return !(totalPhysicalMemoryMb > 1900 && isOsSpecify);
            }
        }

        // run on frame loading
        private void Start(object sender, StartupEventArgs e)
        {
            // Logging is configured first so every later step, including the splash and the
            // self-test, can write to the file log.
            ConfigureLog4Net();
            
            try
            {
                // Splash failures are swallowed so a broken loader image or window cannot stop
                // startup.
                ShowSplashScreen();
            }
            catch (Exception)
            {
                // ignored
            }

            // Logs the ClickOnce deployment version when network-deployed, otherwise the entry
            // assembly version.
            if (ApplicationDeployment.IsNetworkDeployed)
            {
                var deployment = ApplicationDeployment.CurrentDeployment;
                Logger.InfoFormat("Terminal.Dispatcher версия {0}", deployment.CurrentVersion);
            }
            else
            {
                Logger.InfoFormat("Terminal.Dispatcher версия {0}", Assembly.GetEntryAssembly().GetName().Version);
            }
            // Dependencies must be registered before anything touches ModuleContext or
            // DependencyManager; AfterStart and SelfTest below rely on them.
            DependencyConfigurator.RegisterDependencies(new UIManager());

            // Reads and clears the previous run's stored exit code before the self-test can end
            // the process.
            AfterStart();
            
            SetupCodeSignCertificate();

            // Mapping is built and validated before SelfTest. An invalid profile throws out of
            // Start instead of taking the Shutdown(-1) path below.
            InitializeMapper();

            // Exit code -1 tells Stop to skip its entire shutdown sequence, because nothing past
            // this point has been set up yet.
            if (!SelfTest())
            {
                Shutdown(-1);
                return;
            }

            // Dependencies are initialized only after the database has passed SelfTest.
            DependencyConfigurator.Initialize();

            // The window is created here but shown only near the end of Start, after every handler
            // is attached and the culture is set.
            MainWindow = new UIWindow { ShowActivated = true };
            
            // Computes NextRestartDate and starts the 5-minute poll.
            ConfigureRestartTimer();

            // Runs on a background thread, so startup continues while old rows and log files are
            // deleted.
            CleanDb();

            // Records hardware and may switch to the Slim skin before the window is shown.
            DetectConfiguration();

            PaymentEventHandler.Initialize();

            RunWorkers();

            AutorunApps();

            // The watcher handlers are attached before connectionManger.Start, so events raised
            // once it starts reach them.
            var connectionManger = ModuleContext.ConnectionManager;
            var connectionBrokenWatcher = ModuleContext.ConnectionBrokenWatcher;
            connectionManger.ConnectionEstablished += connectionBrokenWatcher.Current_ConnectionEstablished;
            connectionManger.ConnectionBroken += connectionBrokenWatcher.Current_ConnectionBroken;
            connectionManger.ActiveInterfaceChanged += CurrentActiveInterfaceChanged;
            connectionManger.Start();

            // Remote-controller updates are routed to cache-clearing and reload handlers;
            // ServiceParamsUpdated and LanguagesUpdated both only reload languages.
            var remoteController = ModuleContext.RemoteController;
            remoteController.ServicesUpdated += InstanceServicesUpdated;
            remoteController.ButtonsInfoUpdated += InstanceButtonsUpdated;
            remoteController.ButtonsTypeUpdated += InstanceButtonsUpdated;
            remoteController.ServiceParamsUpdated += UpdateLanguagesCallback;
            remoteController.LanguagesUpdated += UpdateLanguagesCallback;
            remoteController.SkinUpdated += SkinUpdateCallback;
            remoteController.UiResourcesUpdated += UiResourcesCallback;
            remoteController.TerminalActivitiesUpdated += TerminalActivitiesCallback;
            remoteController.KioskPropertiesUpdated += KioskPropertiesCallback;
            // A system clock change recomputes the restart date; see SystemEventsTimeChanged.
            SystemEvents.TimeChanged += SystemEventsTimeChanged;

            var paymentsReceiver = ModuleContext.PaymentsReceiver;
            paymentsReceiver.StateError += InstanceStateError;
            paymentsReceiver.NeedAdditionalService += UIDispatcher.ShowAdditionalService;

            // The cash validator is optional. Its handler is attached only when one is registered,
            // and Stop checks the same way.
            var validator = ModuleContext.CashValidator;
            if (validator != null)
            {
                validator.CassetteRemoved += ValidatorCassetteRemoved;
            }

            var validatorService = ModuleContext.RequisitesValidator;
            validatorService.ValidationChanged += RequisitesValidatorOnValidationChanged;
            validatorService.ValidationFinished += RequisitesValidatorOnValidationFinished;

            MultimediaDownloader.MultimediaUpdated += MultimediaUpdated;
            
            ModuleContext.RemoteController.UpdateTime();

            // Culture is changed on this thread only, just before the window shows, so the main
            // window formats currency with it.
            ConfigureCurrentThreadCulture();
            MainWindow.Show();
            MainWindow.Activate();
            // Closes only the threaded loader; the image splash closes itself.
            CloseSplashScreen();
            // The same dispatch also runs on every TerminalActivitiesUpdated event.
            SystemTasks.SystemTaskDispatcher.Dispatch();
           
            connectionManger.UpdateDbConnectionSettings();
            _userActivityTimer = new UserActivityTimer();
            Logger.Info("Terminal.Dispatcher успешно стартовал");
            // The working set in bytes divided by 1024² gives megabytes with two decimals.
            Logger.Info($"Terminal.Dispatcher - виділений об'єм RAM для процесу - {Process.GetCurrentProcess().WorkingSet64/(1024.0*1024.0):N2} MB");
        }

        /// <summary>
        /// Re-dispatches system tasks whenever the remote side sends new terminal activities. This
        /// is the same call Start makes after showing the window.
        /// </summary>
        private void TerminalActivitiesCallback(object sender, EventArgs e)
        {
            SystemTasks.SystemTaskDispatcher.Dispatch();
        }

        /// <summary>
        /// Drops cached token bins and kiosk properties so the next read loads the updated values.
        /// </summary>
        private void KioskPropertiesCallback(object sender, EventArgs e)
        {
            UIDispatcher.ClearTokenBinsListCache();
            UIDispatcher.ClearKioskPropertiesCache();
        }

        // run on frame close
        private void Stop(object sender, ExitEventArgs e)
        {
            // -1 is the code used after a failed SelfTest. In that case no handler, timer or
            // splash was set up, so the whole shutdown sequence is skipped and nothing more runs
            // here.
            if (e.ApplicationExitCode != -1)
            {
                try
                {
                    // Shows the deinitialization image and also starts the splash through
                    // ShowSplashScreen. Any failure is logged only at debug level.
                    var spScreen = new SplashScreen(SplashScreenLoaderHelper.GetLoaderImagePath(LoaderType.Deinitialization));
                    spScreen.Show(true);
                    ShowSplashScreen(LoaderType.Deinitialization);
                }
                catch (Exception ex)
                {
                    Logger.Debug(ex.Message, ex);
                    //silence
                }
                try
                {
                    // The restart watcher starts for every exit except the delayed-start shutdown,
                    // which starts its own delayed process in the switch below.
                    if (e?.ApplicationExitCode != (int) ExitReason.OFF_WITH_CUSTOM_DELAY_START )
                    {
                        RestartHelper.RunRestartWatcher();
                    }
                }
                catch (Exception exception)
                {
                    Logger.Error(exception);
                }

                _userActivityTimer.Dispose();
                // Marks the shared Run helper as deinitializing before dependencies are
                // unregistered.
                Utilities.Run.SetDeinitialization();

                DependencyConfigurator.UnregisterAndUninitialize();
                PaymentEventHandler.Uninitialize();

                // Mirrors the connection subscriptions made in Start.
                var connectionManger = ModuleContext.ConnectionManager;
                var connectionBrokenWatcher = ModuleContext.ConnectionBrokenWatcher;
                connectionManger.ConnectionEstablished -= connectionBrokenWatcher.Current_ConnectionEstablished;
                connectionManger.ConnectionBroken -= connectionBrokenWatcher.Current_ConnectionBroken;
                connectionManger.ActiveInterfaceChanged -= CurrentActiveInterfaceChanged;
                connectionManger.Start();

                var remoteController = ModuleContext.RemoteController;
                remoteController.ServicesUpdated -= InstanceServicesUpdated;
                remoteController.ButtonsInfoUpdated -= InstanceButtonsUpdated;
                remoteController.ButtonsTypeUpdated -= InstanceButtonsUpdated;
                remoteController.ServiceParamsUpdated -= UpdateLanguagesCallback;
                remoteController.LanguagesUpdated -= UpdateLanguagesCallback;
                remoteController.SkinUpdated -= SkinUpdateCallback;
                remoteController.KioskPropertiesUpdated -= KioskPropertiesCallback;
                SystemEvents.TimeChanged -= SystemEventsTimeChanged;

                var paymentsReceiver = ModuleContext.PaymentsReceiver;
                paymentsReceiver.StateError -= InstanceStateError;
                paymentsReceiver.NeedAdditionalService -= UIDispatcher.ShowAdditionalService;

                var validator = ModuleContext.CashValidator;
                if (validator != null)
                {
                    validator.CassetteRemoved -= ValidatorCassetteRemoved;
                }

                var validatorService = ModuleContext.RequisitesValidator;
                validatorService.ValidationChanged -= RequisitesValidatorOnValidationChanged;
                validatorService.ValidationFinished -= RequisitesValidatorOnValidationFinished;

                MultimediaDownloader.MultimediaUpdated -= MultimediaUpdated;

                // Persisted so the next launch's AfterStart can tell whether this exit was a
                // delayed-start shutdown. Save must follow SetValue for the value to outlive the
                // process.
                ModuleContext.StorageManager.Storage.AfterStart.SetValue("LastExitCode", e.ApplicationExitCode);
                ModuleContext.StorageManager.Save();

                // Acts on the exit reason; any other code takes no OS action here.
                switch (e.ApplicationExitCode)
                {
                    case (int)ExitReason.DISPATCHER_RESTART:
                        Logger.Info("Terminal.Dispatcher перезагрузка ПО...");
                        try
                        {
                            // Starts the restart watcher with argument 3; a failure is logged and
                            // shutdown goes on.
                            RestartHelper.RunRestartWatcher(3);
                        }
                        catch (Exception exception)
                        {
                            Logger.Error(exception);
                        }

                        break;
                    case (int) ExitReason.PC_RESTART:
                        Logger.Info("Terminal.Dispatcher перезагрузка ОС...");
                        WindowsController.ExitWindows(RestartOptions.Reboot);
                        // Besides requesting the reboot, arms a timer that repeats the reboot
                        // request every minute.
                        StartRebootControlTimer();
                        break;
                    case (int) ExitReason.PC_SHUTDOWN:
                        Logger.Info("Выключение терминала...");
                        WindowsController.ExitWindows(RestartOptions.ShutDown, true);
                        break;
                    case (int) ExitReason.BIOS_SHUTDOWN:
                        // Sets the system clock to today's midnight plus
                        // BiosRestartMinutesTimespan minutes, then shuts down. Example: 360 gives
                        // 06:00 local time, converted to UTC for SetSystemTime.
                        var biosTime = DateTime.Today;
                        biosTime = biosTime.AddMinutes(ModuleContext.Settings.NetworkSettings.BiosRestartMinutesTimespan);
                        var biosTimeUtc = biosTime.ToUniversalTime();
                        ModuleContext.RemoteController.SetSystemTime(biosTimeUtc, false);
                        Logger.Info("Выключение терминала...");
                        WindowsController.ExitWindows(RestartOptions.ShutDown, true);
                        break;
                     case (int) ExitReason.OFF_WITH_CUSTOM_DELAY_START:
                         Logger.Info("Вимкнення терміналу з відкладеним запуском через 30хв...");
                         RestartHelper.RunDelayStart();
                         break;
                }

                Logger.Info("Terminal.Dispatcher завершил работу");

                CloseSplashScreen();
                // Ends the process with code 0 whatever exit code the application reported.
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Closes the dialog only when the parameters ask for the validation screen and do not ask
        /// to keep it open. Null parameters leave any dialog in place. The result is always passed
        /// to the current screen page. Any exception, including from a null ScreenPage, is logged
        /// instead of reaching the validator.
        /// </summary>
        private static void RequisitesValidatorOnValidationChanged(object sender, RequisiteValidationArgs args)
        {
            try
            {
                if (args.Parameters != null &&
                    args.Parameters.ShowValidationScreen &&
                    !args.Parameters.DoNotCloseValidationScreen)
                {
                    UIDispatcher.CloseDialogWindow();
                }

                UIDispatcher.ScreenPage.ValidationChanged(args.Result);
            }
            catch (Exception e)
            {
                Logger.Error("Ошибка на событии валидации", e);
            }
        }

        /// <summary>
        /// Forwards the final validation result to the current page. Exceptions are logged so they
        /// never reach the validator.
        /// </summary>
        private static void RequisitesValidatorOnValidationFinished(object sender, RequisiteValidationArgs args)
        {
            try
            {
                UIDispatcher.ScreenPage.ValidationFinished(args.Result);
            }
            catch (Exception e)
            {
                Logger.Error("Ошибка на событии валидации", e);
            }
        }

        /// <summary>
        /// Removing the cassette opens the service menu.
        /// </summary>
        private static void ValidatorCassetteRemoved(object sender, EventArgs e)
        {
            UIDispatcher.ShowServiceMenu();
        }

        /// <summary>
        /// Decides whether a payments-receiver error reaches the current page. A jammed validator,
        /// or a removed cashbox while the service manager holds payment methods other than 1, is
        /// handled here and the page is not notified. In that case the UI returns to the default
        /// page only if a receive event is in progress. A null service manager counts as false.
        /// Every other state, or no validator, calls PaymentsReceiverStateError on the page if
        /// there is one.
        /// </summary>
        private static void InstanceStateError(object sender, EventArgs e)
        {
            try
            {
                var validator = ModuleContext.CashValidator;
                if (validator != null)
                {
                    if (validator.CurrentState == ValidatorState.ValidatorJammed ||
                        (validator.CurrentState == ValidatorState.ValidatorCashboxRemoved &&
                         (DBContext.ServiceManager?.ContainsPaymentMethodsExcept(1) ?? false)))
                    {
                        if (ModuleContext.PaymentsReceiver.InCompleteReceiveEvent)
                        {
                            UIDispatcher.LoadDefaultPage();
                        }
                        return;
                    }
                }

                UIDispatcher.ScreenPage?.PaymentsReceiverStateError();
            }
            catch (Exception ex)
            {
                Logger.Warn("Ошибка при вызове StateError", ex);
            }
        }

        /// <summary>
        /// Records the new active interface as a kiosk device, Wi-Fi or Ethernet by its type, and
        /// writes an event log entry. A null interface records nothing.
        /// </summary>
        private static void CurrentActiveInterfaceChanged(object sender, NetworkInterfaceEventArgs e)
        {
            var networkInterface = e.Interface;

            var dbDevice = DependencyManager.Resolve<IDBKioskDeviceManager>();
            
            if (networkInterface != null)
            {
                if (dbDevice != null)
                {
                    dbDevice.AddToKioskDevices(networkInterface.Type == InterfaceType.Wireless ? DeviceType.NetWiFi : DeviceType.NetEthernet, networkInterface.FullName,
                        networkInterface.SerialNumber, networkInterface.Description, false, null);
                }

                // The event text is a series of key=value pairs, each ended by a semicolon. Both
                // characters are therefore replaced by spaces in the interface name to keep the
                // pairs intact. Example: name "a;b=c" becomes "a b c".
                DBContext.EventManager.AddToEventLog(EventSource.Network, EventCode.ActiveInterfaceChanged,
                    $"type={networkInterface.Type};name={networkInterface.FullName.Replace(';', ' ').Replace('=', ' ')};signal_quality={networkInterface.SignalQuality};");
            }
        }

        /// <summary>
        /// Exceptions go to HandleException, which shuts down with a restart reason. A thrown
        /// non-Exception object is logged raw and the application shuts down with code 1.
        /// </summary>
        private void CurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            var exc = e.ExceptionObject as Exception;
            if (exc != null)
            {
                HandleException(exc);
            }
            else
            {
                Logger.Error(e);
                Logger.Error(e.ExceptionObject);
                Shutdown(1);
            }
        }

        /// <summary>
        /// Rebuilds the cached image repository with an integrity check, passing
        /// ServicesContext.Update to it. It then refreshes the ZalletiaImageRepository cache.
        /// </summary>
        private static void RunWorkers()
        {
            ModuleContext.CachedImageRepository.CacheAndValidateIntergity(ServicesContext.Update);
            ModuleContext.ZalletiaImageRepository.UpdateCache();
        }

        /// <summary>
        /// A null or empty list starts nothing; each entry is trimmed before use.
        /// </summary>
        private void AutorunApps()
        {
            var autorunItems = ModuleContext.Settings.AutorunItems;
            if (autorunItems == null || autorunItems.Length == 0)
            {
                return;
            }

            foreach (var item in autorunItems)
            {
                RunProcess(item.Trim());
            }
        }

        /// <summary>
        /// A program counts as running when any process has its file name without extension, e.g.
        /// "tool.exe" looks for "tool"; it is then not started again. Only Win32Exception, such as
        /// a missing file, is caught and logged. Other exceptions from Process.Start propagate into
        /// Start.
        /// </summary>
        private static void RunProcess(string path)
        {
            var processes = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(path));
            if (processes.Length == 0)
            {
                try
                {
                    Process.Start(path);
                    Logger.DebugFormat("Процесс '{0}' запущен", path);
                }
                catch (Win32Exception ex)
                {
                    Logger.DebugFormat("Программа '{0}' не найдена или запуск процесса произошел с ошибкой", path);
                    Logger.DebugFormat("Ошибка: {0}", ex.Message);
                }
            }
            else
            {
                Logger.Debug($"Процесс '{processes[0]}' уже запущен");
            }
        }

        /// <summary>
        /// Time left until the next planned restart: today's midnight plus a randomisation offset
        /// plus a restart delay, both in seconds from kiosk properties. A missing or unparsable
        /// offset becomes a random value in [0, 10800), and the delay defaults to 259200 (3 days).
        /// A moment already passed gets one day added. Example: offset 3600, delay 0, now 14:00
        /// gives today 01:00, which has passed, so tomorrow 01:00, 11 hours away. Design mode
        /// returns one day.
        /// </summary>
        private static TimeSpan RestartInterval
        {
            get
            {
                if (DesignerHelper.IsDesignMode)
                {
                    return TimeSpan.FromDays(1);
                }

                var dbKioskData = DependencyManager.Resolve<IDBKioskData>();

                int rndOffset;
                string rndOffsetValue = dbKioskData.GetKioskProperty(KioskPropertyKeys.RandomizationOffset);
                if (string.IsNullOrEmpty(rndOffsetValue) || !int.TryParse(rndOffsetValue, out rndOffset))
                {
                    // A new Random on each call, so without the property every recalculation picks
                    // a different offset.
                    rndOffset = new Random().Next((int) TimeSpan.FromHours(3).TotalSeconds);
                }

                int defDelay;
                if (!int.TryParse(dbKioskData.GetKioskProperty(KioskPropertyKeys.RestartDelay), out defDelay))
                {
                    defDelay = (int) TimeSpan.FromDays(3).TotalSeconds;
                }

                DateTime restartDateTime = DateTime.Today.AddSeconds(rndOffset) +
                                           TimeSpan.FromSeconds(defDelay);
                if (DateTime.Now > restartDateTime)
                {
                    restartDateTime = restartDateTime.AddDays(1);
                }

                return restartDateTime - DateTime.Now;
            }
        }

        /// <summary>
        /// Absolute restart moment. ConfigureRestartTimer sets it, and systemRestartTimer_Elapsed
        /// compares it with the clock every 5 minutes.
        /// </summary>
        public static DateTime NextRestartDate { get; set; }

        /// <summary>
        /// Connection interval read from the ConnectionInterval kiosk property in seconds. It
        /// defaults to 600 seconds when missing or unparsable and is zero in design mode.
        /// </summary>
        public static TimeSpan ConnectInterval
        {
            get
            {
                if (DesignerHelper.IsDesignMode)
                {
                    return new TimeSpan();
                }

                var dbKioskData = DependencyManager.Resolve<IDBKioskData>();
                int tempSeconds;
                string connectValue = dbKioskData.GetKioskProperty(KioskPropertyKeys.ConnectionInterval);
                if (string.IsNullOrEmpty(connectValue) || !int.TryParse(connectValue, out tempSeconds))
                {
                    tempSeconds = (int) TimeSpan.FromMinutes(10).TotalSeconds;
                }
                return TimeSpan.FromSeconds(tempSeconds);
            }
        }

        /// <summary>
        /// Recomputes NextRestartDate and (re)starts the 5-minute polling timer. It is called at
        /// startup and after every system time change. Errors are logged, so startup continues
        /// without a planned restart.
        /// </summary>
        private void ConfigureRestartTimer()
        {
            try
            {
                NextRestartDate = DateTime.Now + RestartInterval;
                Logger.InfoFormat("Запланирована перезагрузка на {0}", NextRestartDate);
                if (_systemRestartTimer == null)
                {
                    _systemRestartTimer = new System.Timers.Timer();
                    _systemRestartTimer.Elapsed += systemRestartTimer_Elapsed;
                }
                // Stopping before the new settings take effect makes a running timer start its
                // 5-minute period from now.
                _systemRestartTimer.Stop();
                _systemRestartTimer.AutoReset = true;
                _systemRestartTimer.Interval = TimeSpan.FromMinutes(5).TotalMilliseconds;
                _systemRestartTimer.Start();
            }
            catch (Exception e)
            {
                Logger.Error("Ошибка настройки таймера перезагрузки", e);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread, since the timer has no synchronizing object. Once the
        /// restart moment has passed, it blocks until no payment is being processed, checking every
        /// 200 ms, and then requests an OS restart. Because checks are 5 minutes apart, the restart
        /// can come up to 5 minutes late, plus any payment wait.
        /// </summary>
        private static void systemRestartTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (NextRestartDate <= DateTime.Now)
            {
                while (PaymentProcessing.IsBusy)
                {
                    Thread.Sleep(200);
                }

                Logger.Info("Плановая перезагрузка ОС");
                DispatcherController.ShutdownDispatcher(ExitReason.PC_RESTART);
            }
        }

        /// <summary>
        /// Resyncs time through the remote controller, then recomputes the restart date, since
        /// RestartInterval is measured from DateTime.Now.
        /// </summary>
        private void SystemEventsTimeChanged(object sender, EventArgs e)
        {
            ModuleContext.RemoteController.UpdateTime();
            ConfigureRestartTimer();
        }

        /// <summary>
        /// Clears the image cache, fully reloads the service dictionary and clears the services
        /// cache, then rebuilds services. It runs synchronously on the raising thread, without the
        /// gate that InstanceServicesUpdated uses.
        /// </summary>
        private static void InstanceButtonsUpdated(object sender, EventArgs e)
        {
            ModuleContext.CachedImageRepository.ClearCache();
            ModuleContext.ServiceDictionary.Reload(true);
            ModuleContext.ServicesCacheManager.ClearCache();

            ServicesContext.Update();
        }

        /// <summary>
        /// Runs the reload on a background thread. A partial update is dropped unless the start or
        /// default page is shown. It is also dropped if another reload holds the gate, because
        /// WaitOne(0) does not wait. A full update always proceeds and waits for the gate. Example:
        /// two partial updates arrive together; the first takes the gate and the second returns at
        /// once.
        /// </summary>
        private void InstanceServicesUpdated(object sender, ServiceUpdateEventArgs e)
        {
            Utilities.Run.OnBackgroundThread(() =>
                {
                    if (!UIDispatcher.IsStartOrDefaultPage && !e.NeedFullUpdate)
                    {
                        return;
                    }

                    var asyncArgs = e;
                    // Returning here must not call Set, because the gate was not taken; only the
                    // finally block below releases it.
                    if ((asyncArgs.NeedFullUpdate ? ServicesUpdatedOperationResetEvent.WaitOne() : ServicesUpdatedOperationResetEvent.WaitOne(0)) == false)
                    {
                        return;
                    }

                    try
                    {
                        ModuleContext.ServicesCacheManager.ClearCache();
                        ModuleContext.ServiceDictionary.Reload(e.NeedFullUpdate);


                        ServicesContext.Update();


                        // Only a full update also drops cached images and reloads languages.
                        if (e.NeedFullUpdate)
                        {
                            ModuleContext.CachedImageRepository.ClearCache();
                            UpdateLanguage();
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex.Message, ex);
                    }
                    finally
                    {
                        // Released even after a failure; otherwise every later update would be
                        // dropped or would block.
                        ServicesUpdatedOperationResetEvent.Set();
                    }
                },
                2,
                ThreadPriority.Normal);
        }

        private void UpdateLanguagesCallback(object sender, EventArgs e)
        {
            UpdateLanguage();
        }

        private void SkinUpdateCallback(object sender, SkinUpdateEventArgs e)
        {
            // Saves the new skin first, then reloads the current page.
            UIDispatcher.SkinManager.ChangeAndSaveSkin(e.SkinName);
            UIDispatcher.LoadPage(UIDispatcher.CurrentPage, false, true, true, null, null, true);
        }

        private void UiResourcesCallback(object sender, EventArgs e)
        {
            // Resets the skin's resource dictionaries after UI resources change on the remote
            // side.
            UIDispatcher.SkinManager.ResetDictionaries(true);
        }

        /// <summary>
        /// Clearing and reloading run on the calling thread. Only TriggerLanguageUpdate is posted
        /// to the UI thread.
        /// </summary>
        private void UpdateLanguage()
        {
            ModuleContext.LanguageContext.ClearCache();
            ModuleContext.LanguageContext.Reload();
            Utilities.Run.OnUiThread(null, new Action(() =>
            {
                ModuleContext.LanguageContext.TriggerLanguageUpdate();
            }));
        }

        /// <summary>
        /// Services are rebuilt for new multimedia only while the start page is shown.
        /// </summary>
        private void MultimediaUpdated(object sender, EventArgs e)
        {
            if (!UIDispatcher.IsStartPage)
            {
                return;
            }

            ServicesContext.Update();
        }

        private void ShowSplashScreen(LoaderType typeScreenLoader = LoaderType.Initialization)
        {
            // Routes loader messages to the splash; CloseSplashScreen removes this subscription
            // again.
            LoaderPrintMessageHelper.PrintLoaderMessage += PrintSplashScreenMessage;

            if (UseImage)
            {
                try
                {
                    SplashScreen = new SplashScreen(SplashScreenLoaderHelper.GetLoaderImagePath(typeScreenLoader));
                    SplashScreen.Show(true);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
            }
            else
            {
                // A previous loader thread that is still alive has its dispatcher shut down and is
                // joined for up to 10 seconds before a new one starts.
                if (_screenLoaderThread != null &&
                    _screenLoaderThread.IsAlive)
                {
                    ScreenLoader.Dispatcher.InvokeShutdown();
                    _screenLoaderThread.Join(TimeSpan.FromSeconds(10));
                }
                // The loader gets its own thread and dispatcher loop, so it stays responsive while
                // the main thread works through Start. Dispatcher.Run blocks until that dispatcher
                // shuts down.
                _screenLoaderThread = new Thread(delegate ()
                {

                    ScreenLoader = new SplashScreenLoader(typeScreenLoader);
                    // Closing the window ends this thread's dispatcher loop, which lets the thread
                    // finish.
                    ScreenLoader.Closed += (s, e) =>
                    {
                        System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvokeShutdown(DispatcherPriority.Background);
                    };
                    ScreenLoader.Show();
                    ScreenLoader.Activate();
                    System.Windows.Threading.Dispatcher.Run();
                });
                // WPF windows need an STA thread, so the apartment state is set before the thread
                // starts.
                _screenLoaderThread.SetApartmentState(ApartmentState.STA);
                _screenLoaderThread.Start();
            }
        }

        /// <summary>
        /// Stops the threaded loader by shutting down its dispatcher and waits up to 10 seconds.
        /// For the image splash it only unsubscribes. Start and Stop both call it at their ends.
        /// </summary>
        private void CloseSplashScreen()
        {
            if (ScreenLoader != null)
            {
                ScreenLoader.Dispatcher.InvokeShutdown();
                _screenLoaderThread.Join(TimeSpan.FromSeconds(10));
            }

            LoaderPrintMessageHelper.PrintLoaderMessage -= PrintSplashScreenMessage;
        }

        private void PrintSplashScreenMessage(object sender, LoaderPrintMessageEventArgs args)
        {
            // The local copy makes the null check and the call use the same object. Messages that
            // arrive before the loader exists are dropped.
            var loader = ScreenLoader;
            if (loader == null)
            {
                return;
            }

            // The text is set inside Run.OnUiThread with the loader passed in, because the loader
            // window belongs to its own thread.
            Utilities.Run.OnUiThread(loader, () =>
            {
                ScreenLoader.Message.Text = args?.Message;
            });
        }

        private static void StartRebootControlTimer()
        {
            // Repeats every minute, requesting a reboot each time it fires.
            var result = new System.Timers.Timer(TimeSpan.FromMinutes(1).TotalMilliseconds);
            result.Elapsed += (object sender, ElapsedEventArgs e) => { WindowsController.ExitWindows(RestartOptions.Reboot, true); };
            result.AutoReset = true;
            result.Start();
        }

        /// <summary>
        /// UI-thread exceptions are marked handled so WPF does not terminate the process. They are
        /// then passed to HandleException, which shuts down with a restart reason.
        /// </summary>
        private void UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            e.Handled = true;
            HandleException(e.Exception);
        }

        /// <summary>
        /// Logs the exception, then tries to add an event-log entry with its message and stack
        /// trace. If that database write fails, it is logged as fatal and shutdown still proceeds.
        /// OutOfMemoryException requests a PC restart; anything else requests DISPATCHER_RESTART.
        /// </summary>
        private static void HandleException(Exception exc)
        {
            Logger.Error(exc);
            ExitReason reason;

            try
            {
                DBContext.EventManager.AddToEventLog(EventSource.SystemDispatcher,
                    EventCode.DispatcherCriticalProgramError,
                    $"Сообщение: {exc.Message}. {exc.StackTrace})");
            }
            catch (Exception ex)
            {
                Logger.Fatal(ex.Message, ex);
            }

            reason = ExitReason.DISPATCHER_RESTART;
            if (exc is OutOfMemoryException)
            {
                reason = ExitReason.PC_RESTART;
            }

            DispatcherController.ShutdownDispatcher(reason);
        }

        /// <summary>
        /// Sets up the rolling file log at the root of the system drive, e.g. C:\Dispatcher\Logs\
        /// when the system directory is on C:. The file name carries the terminal id from the
        /// certificate. Logs written while the id was -1 are moved or appended into the named file
        /// once a real id exists.
        /// </summary>
        private static void ConfigureLog4Net()
        {
            int terminalId = Certificates.GetTerminalID(Certificate);
            string logsDirPath = Path.GetPathRoot(Environment.SystemDirectory) + "Dispatcher\\Logs\\";

            if (!Directory.Exists(logsDirPath))
            {
                Directory.CreateDirectory(logsDirPath);
            }

            //если логи были записаны до назначения номера терминала
            var unnamedLogFile = Directory.GetFiles(logsDirPath).FirstOrDefault(x => x.Equals(Path.Combine(logsDirPath, "Dispatcher_-1.log")));
            // Acts only when an unnamed file exists and a terminal id is known. With id -1, the
            // unnamed file stays the active log.
            if (string.IsNullOrEmpty(unnamedLogFile) == false && terminalId != -1)
            {
                //то надо их перенести в файл с именем терминала
                var terminalLogFile = Path.Combine(logsDirPath, string.Format("Dispatcher_{0}.log", terminalId));
                if (File.Exists(terminalLogFile))
                {
                    //если файл с именем терминала уже существует, то надо его дополнить логами
                    var logs = File.ReadAllText(unnamedLogFile);
                    File.AppendAllText(terminalLogFile, logs);
                    File.Delete(unnamedLogFile);
                }
                else
                {
                    //иначе просто переименовать файл
                    File.Move(unnamedLogFile, terminalLogFile);
                }
            }

            // Rolls by date and by size: a new file each day and whenever one reaches 10^6 bytes,
            // keeping up to 100 size backups. PreserveLogFileNameExtension places the date and
            // counter before ".log". CountDirection 1 makes higher counters newer. The layout
            // includes the calling method.
            var rollingAppender = new RollingFileAppender
            {
                Name = "RollingFileAppender",
                File = logsDirPath + string.Format("Dispatcher_{0}.log", terminalId),
                AppendToFile = true,
                RollingStyle = RollingFileAppender.RollingMode.Composite,
                PreserveLogFileNameExtension = true,
                DatePattern = "_yyyy.MM.dd",
                MaxFileSize = (long) Math.Pow(10, 6),
                MaxSizeRollBackups = 100,
                CountDirection = 1,
                Layout = new PatternLayout("%date [%thread] %-5level %logger %method - %message%newline"),
                Encoding = Encoding.UTF8
            };
            rollingAppender.ActivateOptions();

            // BasicConfigurator attaches the appender to the root logger, so the "AppLogger"
            // logger writes here.
            BasicConfigurator.Configure(rollingAppender);
        }

        /// <summary>
        /// Adds a second appender that writes entries into the Log table of the local SQLite
        /// database, batched by DbLoggerBufferSize. It is skipped when disabled in the logger
        /// settings. Only SelfTest calls it, right after recreating the database.
        /// </summary>
        private static void ConfigureDbLog4Net()
        {
            if (!ModuleContext.Settings.LoggerSettings.DbLoggerEnabled)
            {
                return;
            }

            var adoNetAppender = new AdoNetAppender
            {
                AppSettingsKey = "ADONetAppender",
                ConnectionType = "System.Data.SQLite.SQLiteConnection, System.Data.SQLite, Version=1.0.97.0",
                BufferSize = ModuleContext.Settings.LoggerSettings.DbLoggerBufferSize,
                ConnectionString = DBContext.DBManager.ConnectionString,
                CommandText = "INSERT INTO Log (date, level, thread, logger, method, message)" +
                              " VALUES (@Date, @Level, @Thread, @Logger, @Method, @Message)"
            };

            // The six parameters fill the six columns named in CommandText, and each ParameterName
            // must match a placeholder there. Dates are written as raw timestamps; the rest go
            // through pattern layouts.
            var dateParameter = new AdoNetAppenderParameter
            {
                DbType = DbType.DateTime,
                Layout = new RawTimeStampLayout(),
                ParameterName = "@Date"
            };

            var levelParameter = new AdoNetAppenderParameter
            {
                DbType = DbType.String,
                Layout = new Layout2RawLayoutAdapter(new PatternLayout("%level")),
                ParameterName = "@Level"
            };

            var threadParameter = new AdoNetAppenderParameter
            {
                DbType = DbType.String,
                Layout = new Layout2RawLayoutAdapter(new PatternLayout("%thread")),
                ParameterName = "@Thread"
            };

            var loggerParameter = new AdoNetAppenderParameter
            {
                DbType = DbType.String,
                Layout = new Layout2RawLayoutAdapter(new PatternLayout("%logger")),
                ParameterName = "@Logger"
            };

            var methodParameter = new AdoNetAppenderParameter
            {
                DbType = DbType.String,
                Layout = new Layout2RawLayoutAdapter(new PatternLayout("%method")),
                ParameterName = "@Method"
            };

            var messageParameter = new AdoNetAppenderParameter
            {
                DbType = DbType.String,
                Layout = new Layout2RawLayoutAdapter(new PatternLayout("%message")),
                ParameterName = "@Message"
            };

            adoNetAppender.AddParameter(dateParameter);
            adoNetAppender.AddParameter(levelParameter);
            adoNetAppender.AddParameter(threadParameter);
            adoNetAppender.AddParameter(loggerParameter);
            adoNetAppender.AddParameter(methodParameter);
            adoNetAppender.AddParameter(messageParameter);
            // Applies the settings before the appender is attached below.
            adoNetAppender.ActivateOptions();

            BasicConfigurator.Configure(adoNetAppender);
        }

        /// <summary>
        /// Records this machine's hardware in the kiosk device table via WMI: CPU, GPU, disk,
        /// memory, motherboard, OS and up to two monitors. Each part is recorded only when its name
        /// came back non-empty. Everything runs in one try block, so the first exception skips the
        /// remaining parts and is only logged.
        /// </summary>
        private static void DetectConfiguration()
        {
            var dbKioskDevice = DependencyManager.Resolve<IDBKioskDeviceManager>();
            try
            {
                string cpuName = WmiQuery.ExecuteWmiQuery<string>("Win32_Processor", "Name");
                string cpuSerial = WmiQuery.ExecuteWmiQuery<string>("Win32_Processor", "ProcessorId");
                if (!string.IsNullOrEmpty(cpuName))
                {
                    dbKioskDevice.AddToKioskDevices(DeviceType.Cpu, cpuName, cpuSerial, string.Empty, false, null);
                }

                string gpuName = WmiQuery.ExecuteWmiQuery<string>("Win32_VideoController", "Name");
                uint? gpuMemory = WmiQuery.ExecuteWmiQuery<uint?>("Win32_VideoController", "AdapterRAM");
                if (!string.IsNullOrEmpty(gpuName))
                {
                    // AdapterRAM is in bytes, e.g. 268435456 becomes "256 Mb"; a missing value
                    // shows "0 Mb".
                    dbKioskDevice.AddToKioskDevices(DeviceType.VideoCard,
                        gpuName, string.Empty, $"{(gpuMemory ?? 0) / 1024 / 1024} Mb", false, null);
                }

                string hddName = WmiQuery.ExecuteWmiQuery<string>("Win32_DiskDrive", "Caption");
                string hddSerial = WmiQuery.ExecuteWmiQuery<string>("Win32_PhysicalMedia", "SerialNumber");
                if (!string.IsNullOrEmpty(hddName))
                {
                    dbKioskDevice.AddToKioskDevices(DeviceType.HardDisk,
                        hddName, hddSerial, string.Empty, false, null);
                }

                string memoryType = WmiQuery.ExecuteWmiQuery<string>("Win32_PhysicalMemory", "Name");
                ulong? memory = WmiQuery.ExecuteWmiQuery<ulong?>("Win32_ComputerSystem", "TotalPhysicalMemory");
                if (!string.IsNullOrEmpty(memoryType))
                {
                    // Total memory is converted from bytes to megabytes the same way as the video
                    // memory.
                    dbKioskDevice.AddToKioskDevices(DeviceType.Memory,
                        memoryType,
                        string.Empty,
                        $"{(memory ?? 0) / 1024 / 1024} Mb",
                        false,
                        null);
                }

                string mbType = WmiQuery.ExecuteWmiQuery<string>("Win32_ComputerSystem", "Model");
                if (!string.IsNullOrEmpty(mbType))
                {
                    dbKioskDevice.AddToKioskDevices(DeviceType.Motherboard, mbType, string.Empty, string.Empty, false, null);
                }

                dbKioskDevice.AddToKioskDevices(DeviceType.OperationSystem,
                    GetOsInfo(),
                    Win32Helper.WindowsProductKey,
                    string.Empty,
                    false, null);

                // WPF keeps the rendering tier in the high word of RenderCapability.Tier. Shifting
                // by 16 yields 0, 1 or 2 for none, partial or full hardware acceleration.
                int acceleratedGraphics = RenderCapability.Tier >> 16;
                switch (acceleratedGraphics)
                {
                    case 0:
                        Logger.Info("Графическая система не поддерживает аппаратное ускорение графики");
                        // Switches to the Slim skin only when the Default skin is active and the
                        // UI settings allow it.
                        if (UIDispatcher.SkinManager.ActiveSkin.Name == "Default" &&
                            ModuleContext.Settings.UISettings.UseSlimIfNotAccelerated)
                        {
                            UIDispatcher.SkinManager.ChangeSkin("Slim", false);
                        }
                        break;
                    case 1:
                        Logger.Info("Графическая система частично поддерживает аппаратное ускорение графики");
                        break;
                    case 2:
                        Logger.Info("Графическая система поддерживает аппаратное ускорение графики");
                        break;
                }

                var displays = WmiQuery.GetMonitorDetails();
                // Monitors are processed only when WMI found at least one.
                if (displays.Count > 0)
                {
                    string allDisplaysInfo = string.Empty;
                    int i = 1;
                    // The description lists every screen: the primary as "Main" and the others as
                    // "DisplayN", where N is the screen's position in the list. For example, a
                    // primary screen followed by one more gives "Main:...; Display2:...; ". This
                    // text is attached to each recorded monitor.
                    foreach (Utilities.Screen display in Utilities.Screen.Screens)
                    {
                        allDisplaysInfo += display.Primary
                            ? $"Main:{display.DisplayInfo}; "
                            : $"Display{i}:{display.DisplayInfo}; ";
                        i++;
                    }

                    i = 1;
                    // Starts with both monitor slot types. Each recorded monitor removes the value
                    // AddToKioskDevices reports, and any slot left over gets a removal time.
                    // Example: one monitor recorded as main leaves the reserved slot marked
                    // removed.
                    List<int> removeDevValues = new List<int> { (int)DeviceType.VideoCardScreenMain, (int)DeviceType.VideoCardScreenReserved };
                    foreach (var display in displays)
                    {
                        // Only the first two monitors are recorded: the first as main, the second
                        // as reserved.
                        if (i > 2)
                        {
                            break;
                        }
                        
                        var deviceType = i == 1 ? DeviceType.VideoCardScreenMain : DeviceType.VideoCardScreenReserved;
                        dbKioskDevice.AddToKioskDevices(deviceType,
                            $"{display.Manufacturer}/{display.ProductCodeID}",
                            display.SerialNum,
                            $"{allDisplaysInfo} {display.InstanceName};",
                            out int deviceValue,
                            false,
                            null,
                            DeviceType.VideoCardScreenMain, DeviceType.VideoCardScreenReserved);

                        removeDevValues.Remove(deviceValue);
                        i++;
                    }

                    if (removeDevValues.Count > 0)
                    {
                        foreach (var removeDevValue in removeDevValues)
                        {
                            dbKioskDevice.SetTimeRemove((DeviceType)removeDevValue);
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
        /// Returns whether startup may continue. With a certificate and a positive terminal id, the
        /// database must belong to that terminal; otherwise it is recreated, its connection tested
        /// and database logging configured. A non-positive id logs an error and leaves the result
        /// false. Without a certificate, the error is logged and the result is true. With a
        /// certificate, the structure update runs whatever the id check gave. Any exception returns
        /// false, so Start shuts down with -1.
        /// </summary>
        private static bool SelfTest()
        {
            var result = false;

            var dbManager = DBContext.DBManager;
            try
            {
                Logger.Info("Загрузка сертификата терминала...");
                var certificate = Certificates.GetTerminalCertificate();
                if (certificate != null)
                {
                    Logger.Info("Сертификат терминала успешно загружен");

                    int terminalId = Certificates.GetTerminalID(certificate);
                    if (terminalId > 0)
                    {
                        Logger.InfoFormat("Терминалу присвоен #{0}", terminalId);
                        Logger.Info("Проверка принадлежности БД терминалу...");
                        if (dbManager.CheckForCompatibility(terminalId))
                        {
                            Logger.Info("Проверка принадлежности БД терминалу успешно выполнена");
                            result = true;
                        }
                        else
                        {
                            Logger.Warn("БД не принадлежит данному терминалу");
                            Logger.Info("Создание новой БД...");
                            dbManager.Recreate(false);
                            Logger.Info("Новая БД создана");
                            Logger.Info("Проверка связи с БД...");
                            dbManager.TestConnection();
                            ConfigureDbLog4Net();
                            Logger.Info("Проверка связи с БД выполнена");
                            result = true;
                        }
                    }
                    else
                    {
                        Logger.Error("Номер терминала неверный");
                    }

                    int oldVersion, newVersion;
                    // A log entry is written only when the schema version changed.
                    dbManager.UpdateDbStructure(out oldVersion, out newVersion);
                    if (oldVersion != newVersion)
                    {
                        Logger.InfoFormat("БД обновлена с версии {0} до версии {1}", oldVersion, newVersion);
                    }
                }
                else
                {
                    Logger.Error("Сертификат терминала не загружен");
                    result = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
                Logger.Error("Все необходимые проверки не выполнены. Запуск невозможен");
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Runs on a background thread. Deletes event-log entries, traffic and sent cassettes older
        /// than 7 days (UTC), and cash snapshots older than 30 days (UTC). Statistics, ratings and
        /// returned bills older than 30 days (local time) go next, then logs older than the
        /// configured months, then old log files. One try block covers everything, so a failure
        /// stops the remaining steps.
        /// </summary>
        private static void CleanDb()
        {
            Utilities.Run.OnBackgroundThread(() =>
            {
                var dbEvent = DependencyManager.Resolve<IDBKioskEventManager>();
                var dbCassette = DependencyManager.Resolve<IDBCassetteManager>();
                var dbLogs = DependencyManager.Resolve<IDBLogsManager>();
                var dbStatistic = DependencyManager.Resolve<IDBStatisticManager>();
                var dbBills = DependencyManager.Resolve<IDBBillsManager>();
                var dbEvaluation = DependencyManager.Resolve<IDBTerminalEvaluations>();
                var dbCashSnapshot = DependencyManager.Resolve<IDBCashSnapshotManager>();
                
                try
                {
                    Logger.Info($"Очистка локальной БД...");
                    dbEvent.DeleteEventLogEntry(DateTime.UtcNow.AddDays(-7));
                    dbEvent.DeleteTraffic(DateTime.UtcNow.AddDays(-7));
                    dbCassette.DeleteSentCassettesForPeriod(DateTime.UtcNow.AddDays(-7));
                    dbCashSnapshot.DeleteCashBalanceSnapshots(DateTime.UtcNow.AddDays(-30));
                    dbStatistic.DeleteServiceStatistic(DateTime.Now.AddDays(-30));
                    dbEvaluation.DeleteRating(DateTime.Now.AddDays(-30));
                    dbBills.DeleteReturnBillToHistory(DateTime.Now.AddDays(-30));
                    
                    // Example: a setting of 3 deletes database logs older than now minus 3 months.
                    var months = ModuleContext.SettingsManager.Settings.LoggerSettings.CleanDbLogsEveryMonthPeriod;
                    dbLogs.DeleteLogsEntry(DateTime.Now.AddMonths(months * -1));
                    CleanLogFiles();
                    
                    // Vacuums at most once a week. The time is saved to settings so the interval
                    // holds across restarts.
                    if (ModuleContext.SettingsManager.Settings.LastDbVacuum < DateTime.Now.AddDays(-7))
                    {
                        DBContext.DBManager.Vacuum();
                        ModuleContext.SettingsManager.Settings.LastDbVacuum = DateTime.Now;
                        ModuleContext.SettingsManager.Save();
                    }
                    Logger.Info($"Очистка локальной БД выполнена успешно");
                }
                catch (Exception ex)
                {
                    Logger.Error($"{ex.Message}");
                }
            },
                2,
                ThreadPriority.Normal);
        }

        /// <summary>
        /// Deletes every file matching "Dispatcher*.log*", including rolled ones, whose last write
        /// time plus the configured months is before now. Example: with 2 months, a file last
        /// written 3 months ago is deleted, while one written last week is kept.
        /// </summary>
        private static void CleanLogFiles()
        {
            var logFiles = Directory.GetFiles(System.IO.Path.GetPathRoot(Environment.SystemDirectory) + "Dispatcher\\Logs\\",
                "Dispatcher*.log*");
            
            foreach (var logFile in logFiles)
            {
                if(File.GetLastWriteTimeUtc(logFile).AddMonths(ModuleContext.SettingsManager.Settings.LoggerSettings.CleanLogsEveryMonthPeriod) < DateTime.UtcNow)
                { File.Delete(logFile); }
            }
        }

        /// <summary>
        /// Builds a display name from Environment.OSVersion for NT platforms, such as "Windows 7"
        /// or "Windows 10", and appends the service pack when present. Windows 11 reports major
        /// version 10, so build 22000 and above is told apart. Unknown versions and non-NT
        /// platforms give an empty string.
        /// </summary>
        private static string GetOsInfo()
        {
            OperatingSystem os = Environment.OSVersion;
            Version osVersion = os.Version;
            string physicalOS = "";
            if (os.Platform == PlatformID.Win32NT)
            {
                switch (osVersion.Major)
                {
                    case 3:
                        physicalOS = "NT 3.51";
                        break;
                    case 4:
                        physicalOS = "NT 4.0";
                        break;
                    case 5:
                        physicalOS = osVersion.Minor == 0 ? "2000" : "XP";
                        break;
                    case 6:
                        switch (osVersion.Minor)
                        {
                            case 0:
                                physicalOS = "Vista";
                                break;
                            case 1:
                                physicalOS = "7";
                                break;
                            case 2:
                                physicalOS = "8";
                                break;
                        }
                        break;
                    case 10:
                        if (osVersion.Minor == 0)
                        {
                            if (osVersion.Build >= 22000) physicalOS = "11";
                            else physicalOS = "10";
                        }
                        break;
                }
            }

            if (!string.IsNullOrEmpty(physicalOS))
            {
                physicalOS = "Windows " + physicalOS;
                if (!string.IsNullOrEmpty(os.ServicePack))
                {
                    physicalOS += " " + os.ServicePack;
                }
            }

            return physicalOS;
        }

        private static void ConfigureCurrentThreadCulture()
        {
            // Clone gives a writable copy, since the current culture may be read-only.
            var currentCulture = Thread.CurrentThread.CurrentCulture.Clone() as CultureInfo ?? CultureInfo.InvariantCulture;
            // Currency formatting on this thread then groups digits with spaces, uses a point
            // before the fraction and shows no symbol. Other threads keep their own culture.
            currentCulture.NumberFormat.CurrencyGroupSeparator = " ";
            currentCulture.NumberFormat.CurrencyDecimalSeparator = ".";

            currentCulture.NumberFormat.CurrencySymbol = string.Empty;

            Thread.CurrentThread.CurrentCulture = currentCulture;
        }

        /// <summary>
        /// Registers all AutoMapper profiles in the static Mapper. AssertConfigurationIsValid
        /// throws if a profile leaves destination members unmapped, which stops startup before
        /// SelfTest.
        /// </summary>
        private static void InitializeMapper()
        {
            Mapper.Initialize(cfg =>
            {
                cfg.AddProfile<GiocItemMapperProfile>();
                cfg.AddProfile<PropertiesMapperProfile>();
                cfg.AddProfile<PersonalAreaMapperProfile>();
                cfg.AddProfile<MiddlewareMapperProfile>();
                cfg.AddProfile<global::Dispatcher.MapperProfiles.PaymentMapperProfile>();
                cfg.AddProfile<ValidationMapperProfile>();
                cfg.AddProfile<VerificationMapperProfile>();
                cfg.AddProfile<global::Dispatcher.Xaml.Communal.Mapper.CommunalMapperProfile>();
            });
            Mapper.AssertConfigurationIsValid();
        }
        
        /// <summary>
        /// Runs on a background thread. A failure to check the code-signing certificate is only
        /// logged and does not affect startup.
        /// </summary>
        private void SetupCodeSignCertificate()
        {
            Utilities.Run.OnBackgroundThread(() =>
            {
                try
                {
                    Certificates.CheckCodeSigningCertificate();
                }
                catch (Exception ex)
                {
                    Logger.Error("Не вдалося додати сертифікт підпису коду в довірені.");
                    Logger.Error(ex.Message, ex);
                }
            },
            2,
            ThreadPriority.Normal);
        }

        /// <summary>
        /// If the previous run ended with OFF_WITH_CUSTOM_DELAY_START, as stored by Stop, the
        /// delayed restart is stopped. The value is then removed and saved, so it applies to one
        /// launch only. Errors, including those from reading the value, are logged and startup
        /// continues.
        /// </summary>
        private void AfterStart()
        {
            try
            {
                if (ModuleContext.StorageManager.Storage.AfterStart.Value<int>("LastExitCode") == (int) ExitReason.OFF_WITH_CUSTOM_DELAY_START)
                {
                    Logger.Info(
                        $"Останнє вимкнення було відкладенням старту. Перевіряємо і тушимо процес RestartWatcher.");
                    RestartHelper.StopDelayRestart();
                }

                ModuleContext.StorageManager.Storage.AfterStart.RemoveValue("LastExitCode");
                ModuleContext.StorageManager.Save();
            }
            catch (Exception e)
            {
                Logger.Error(e.Message ?? string.Empty, e);
            }
        }
    }
}
