/*
 * Runs server-issued kiosk commands and the calls around them: a connection guard with retry
 * back-off, a signal that is raised while a command runs, and handlers for reboot, shutdown,
 * software restart, log upload, address-table, bill and configuration updates. ExecuteAction skips
 * work while disconnected or before _nextConnectDate, and on failure pushes that date forward by
 * an amount chosen from the exception type. ExecuteRequiredCommand wraps a command in
 * ExecuteCommand, which sets _pauseCommandExecutingEvent for the duration and resets it afterwards
 * even when the command throws. Most handlers record their outcome on the shared command field and
 * then report it with SetCommandStatus. The configuration handler copies non-null server values
 * onto local settings, saves them and restarts the application.
 */
namespace RemoteController
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.ServiceModel;
    using Interfaces;
    using Interfaces.DB;
    using Interfaces.Language;
    using Newtonsoft.Json;
    using Garvifen.BusinessObjects.Exceptions;
    using Garvifen.BusinessObjects.Kiosk;
    using Garvifen.BusinessObjects.Service;
    using Garvifen.BusinessObjects.SystemEvent;
    using Garvifen.TerminalServer.UpdatesService;
    using SettingsConfig.Sections;
    using global::RemoteController.Model;
    using global::RemoteController.SendLog;
    using Utilities;
    using Utilities._7zArchiver;
    using Utilities.ExtensionHelpers;

    internal partial class RemoteController : IRemoteController, IInitializable
    {
        /// <summary>
        /// Runs action only while connected and once the back-off time has passed. Exceptions are
        /// logged and turned into a new _nextConnectDate instead of reaching the caller.
        /// </summary>
        private void ExecuteAction(Action action)
        {
            if (!ConnectionManager.IsConnected || _nextConnectDate > DateTime.Now)
                return;
            // Snapshot of the back-off time, so the catch blocks can tell whether action itself
            // already moved _nextConnectDate. The one-minute default is applied only if it did
            // not.
            var tmpNextConnectDate = _nextConnectDate;
            try
            {
                action();
            }
            catch (StatusCodeException ex)
            {
                Logger.Error(ex.Message);
                // StatusCodeException and generic failures count as abortive attempts.
                // Communication errors and timeouts only delay the next try.
                _abortiveAttemptsCount++;
                if (tmpNextConnectDate == _nextConnectDate)
                    _nextConnectDate = DateTime.Now.AddMinutes(1);
            }
            catch (CommunicationException ex)
            {
                Logger.Info("Отправка данных неуспешна, повтор через 10 секунд", ex);
                // Communication faults retry after 10 seconds and timeouts after 30, overwriting
                // any date that action may have set.
                _nextConnectDate = DateTime.Now.AddSeconds(10);
            }
            catch (TimeoutException)
            {
                Logger.Info("Отправка данных неуспешна (таймаут), повтор через 30 секунд");
                _nextConnectDate = DateTime.Now.AddSeconds(30);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                _abortiveAttemptsCount++;
                if (tmpNextConnectDate == _nextConnectDate)
                    _nextConnectDate = DateTime.Now.AddMinutes(1);
            }
        }

        /// <summary>
        /// Both overloads only bind the client, and the command, into a parameterless action so
        /// that ExecuteCommand can wrap it.
        /// </summary>
        private void ExecuteRequiredCommand(Action<IUpdatesService> action, IUpdatesService client)
        {
            ExecuteCommand(() => action(client));
        }

        private void ExecuteRequiredCommand(Action<IUpdatesService, KioskCommand> action, IUpdatesService client, KioskCommand cmd)
        {
            ExecuteCommand(() => action(client, cmd));
        }

        /// <summary>
        /// The event is set before action runs and reset in finally, so a command that throws never
        /// leaves it set. The exception itself is not caught here and reaches the caller.
        /// </summary>
        private void ExecuteCommand(Action action)
        {
            try
            {
                Logger.Info("Запуск роботы потока StatusSender.");
                _pauseCommandExecutingEvent.Set();
                action();
            }
            finally
            {
                Logger.Info("Выполнение команды завершено. Перевод потока StatusSender в режим ожидания");
                _pauseCommandExecutingEvent.Reset();
            }
        }

        /// <summary>
        /// Once a call with timeChangeForDelayStart true has run, later calls return at once while
        /// _isShutdownWithTimeChanging stays set.
        /// </summary>
        public void SetSystemTime(DateTime time, bool timeChangeForDelayStart = false)
        {
            if (_isShutdownWithTimeChanging)
                return;

            Logger.InfoFormat("Установка времени на: {0:dd.MM.yyyy HH:mm}", time);
            // Each DateTime component is converted to Int16 for the SYSTEMTIME struct; every
            // component fits, since the year is at most 9999.
            var st = new SystemTime.SYSTEMTIME
            {
                year = Convert.ToInt16(time.Year),
                month = Convert.ToInt16(time.Month),
                day = Convert.ToInt16(time.Day),
                hour = Convert.ToInt16(time.Hour),
                minute = Convert.ToInt16(time.Minute),
                second = Convert.ToInt16(time.Second),
                milliseconds = Convert.ToInt16(time.Millisecond),
            };
            // The flag is set before the system call, so it stays set even if SetSystemTime
            // throws.
            _isShutdownWithTimeChanging = timeChangeForDelayStart;
            SystemTime.SetSystemTime(ref st);
            Logger.Info("Установка времени выполнена успешно");
        }

        /// <summary>
        /// Sends a new list of services in technical break to ServiceInfoProvider and announces it,
        /// but only when the service ids differ from ServicesInTechnicalBrake. Errors are logged
        /// and swallowed.
        /// </summary>
        private void SetTechnicalBreaks(IEnumerable<ServiceTechnicalBreak> technicalBreaksServices)
        {
            try
            {
                // Skips when both lists are empty, or when the incoming ids equal the current ones
                // in the same order. For example, current [3,5] and incoming [5,3] counts as a
                // change, and null input with a non-empty current list clears it.
                if (!ServicesInTechnicalBrake.Any() && (technicalBreaksServices == null || !technicalBreaksServices.Any()) ||
                    technicalBreaksServices != null && technicalBreaksServices.Any() &&
                    technicalBreaksServices.Select(x => x.ServiceId).SequenceEqual(ServicesInTechnicalBrake))
                    return;

                ServiceInfoProvider.UpdateServicesInTechnicalBrake(technicalBreaksServices ?? new List<ServiceTechnicalBreak>());
                // Null input is stored as an empty sequence, so the next comparison sees an empty
                // list.
                ServicesInTechnicalBrake = (technicalBreaksServices ?? new List<ServiceTechnicalBreak>()).Select(x => x.ServiceId);
                PostServicesUpdated(true);
            }
            catch (Exception ex)
            {
                Logger.Error("Не вдалося оновити сервіси в технічній перерві.");
                Logger.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Runs only on the first call, because _notFirstConnection is set before any download; a
        /// skipped step is not retried through this method. Each step runs only if its flag is set
        /// and controllerEvent stays unsignalled for 500 ms.
        /// </summary>
        private void DownloadBasicData(IUpdatesService client)
        {
            if (_notFirstConnection) return;

            _notFirstConnection = true;

            if (_needUpdateAddressList && !controllerEvent.WaitOne(500))
            {
                Logger.Info("Початкове завантаження списку адрес серверів...");
                ExecuteRequiredCommand(UpdateAddressTable, client);
                // Reached only if the command did not throw. ExecuteCommand does not catch, so an
                // exception leaves the flag set and ends this method.
                _needUpdateAddressList = false;
            }

            if (_needUpdateUsers && !controllerEvent.WaitOne(500))
            {
                Logger.Info("Початкове завантаження списку сервісних інженерів...");
                ExecuteRequiredCommand(UpdateUsers, client);
                _needUpdateUsers = false;
            }

            if (_needUpdateKioskProperties && !controllerEvent.WaitOne(500))
            {
                Logger.Info("Початкове завантаження властивостей терміналу...");
                ExecuteRequiredCommand(UpdateKioskProperties, client);
                _needUpdateKioskProperties = false;
                // The downloaded properties are read back only in this branch, after the flag is
                // cleared.
                ReadKioskProperties();
            }
        }

        /// <summary>
        /// After DefaultPageWaiter returns, a current command is marked successful and reported
        /// before the dispatcher is shut down for a reboot. Without a command, nothing is shut
        /// down.
        /// </summary>
        private void RestartOS(IUpdatesService client)
        {
            DefaultPageWaiter.Wait(null);
            if (command == null)
                return;
            command.ExecutedSuccess = true;
            SetCommandStatus(client);
            DispatcherController.ShutdownDispatcher(ExitReason.RebootSystem, true);
        }

        /// <summary>
        /// Reports success before shutting down. An optional bios_time argument, parsed as a
        /// TimeSpan, moves the system clock to that time of today, converted to UTC, with the
        /// delayed-start flag set.
        /// </summary>
        private void ShutdownOS(IUpdatesService client, KioskCommand kioskCommand)
        {
            Logger.Info("Команда на вимкнення комп'ютера.");
            DefaultPageWaiter.Wait(null);
            command.ExecutedSuccess = true;
            SetCommandStatus(client);
            string strBiosTime = null;
            if (!string.IsNullOrEmpty(kioskCommand.RawArgs))
            {
                strBiosTime = new KioskArguments(kioskCommand.RawArgs)["bios_time"];
                if (!string.IsNullOrEmpty(strBiosTime))
                {
                    if (TimeSpan.TryParse(strBiosTime, out var biosTime))
                    {
                        // For bios_time "06:30", TotalMinutes is 390, which gives 06:30 today in
                        // local time; ToUniversalTime then converts it.
                        var biosDateTime = DateTime.Today.AddMinutes(biosTime.TotalMinutes).ToUniversalTime();
                        Logger.Info("Переведення часу на " + biosDateTime.ToString("T", DateTimeFormatInfo.InvariantInfo));

                        SetSystemTime(biosDateTime, true);
                    }
                }
            }
            Logger.Info("Вимкнення комп'ютера...");
            // The second argument is true only when no bios_time value was given. A value that is
            // present but cannot be parsed still makes it false.
            DispatcherController.ShutdownDispatcher(ExitReason.Shutdown, string.IsNullOrEmpty(strBiosTime));
        }

        private void RestartSoftware(IUpdatesService client)
        {
            DefaultPageWaiter.Wait(null);
            if (command == null)
                return;
            command.ExecutedSuccess = true;
            SetCommandStatus(client);
            DispatcherController.ShutdownDispatcher(ExitReason.RestartApp, true);
        }

        /// <summary>
        /// Uploads the parts requested in RawArgs, each flagged with "1", in a fixed order:
        /// screenshot, system event log, application event log, config, logs, then watchdog logs.
        /// Cancellation is checked before each part and before each log file.
        /// </summary>
        private void SendLogsToServer(IUpdatesService client, KioskCommand executingCommand)
        {
            Logger.InfoFormat("Отправка логов терминала на сервер... Обьем трафика до начала операции: {0}", ConnectionManager.CurrentInterfaceTrafficUsage);

            try
            {
                string[] formats = { "en-US", "ru-RU", "uk-UA" };
                var args = new KioskArguments(executingCommand.RawArgs);
                // Missing or unparsable dates widen the range, with dateFrom falling back to
                // MinValue and dateTo to MaxValue.
                if (!XDateTime.TryParse(args["dateFrom"], formats, out DateTime dateFrom))
                    dateFrom = DateTime.MinValue;

                if (!XDateTime.TryParse(args["dateTo"], formats, out DateTime dateTo))
                    dateTo = DateTime.MaxValue;

                // A parsed dateTo gains one day minus one millisecond, so a midnight dateTo covers
                // that whole day up to 23:59:59.999. MaxValue is left alone because adding a day
                // to it would overflow.
                if (dateTo.Date < DateTime.MaxValue.Date)
                    dateTo = dateTo.AddDays(1).AddMilliseconds(-1);

                var takeScreenShot = args["TakeScreenshot"];
                var systemLog = args["systemEventLog"];
                var appEventLog = args["appEventLog"];
                var getConfig = args["config"];
                var sendLogs = args["logs"];
                var sendWatchDogLogs = args["SendWatchDogLogs"];

                CommandCancellationToken.ThrowIfCancellationRequested();
                if (takeScreenShot == "1")
                {
                    var screenshotData = ScreenshotTaker.GetScreenshotData();
                    client.SendLogs(executingCommand.KioskCommandID, "screenshot.jpg", screenshotData);
                }

                CommandCancellationToken.ThrowIfCancellationRequested();
                if (systemLog == "1")
                {
                    var systemEventLog = LogsFactory.CreateSystemEventLog(dateFrom, dateTo);
                    // Empty results are skipped, so no empty archive is sent.
                    if (systemEventLog.Length != 0)
                    {
                        SevenZipHelper.CreateArhive("system.csv", systemEventLog, out var fileName, out var archiveData);
                        client.SendLogs(executingCommand.KioskCommandID, fileName, archiveData);
                    }
                }

                CommandCancellationToken.ThrowIfCancellationRequested();
                if (appEventLog == "1")
                {
                    var appEventLogData = LogsFactory.CreateAppEventLog(dateFrom, dateTo);
                    if (appEventLogData.Length != 0)
                    {
                        SevenZipHelper.CreateArhive("application.csv", appEventLogData, out var fileName, out var archiveData);
                        client.SendLogs(executingCommand.KioskCommandID, fileName, archiveData);
                    }
                }

                CommandCancellationToken.ThrowIfCancellationRequested();
                if (getConfig == "1")
                {
                    var configData = LogsFactory.CreateConfig();
                    if (configData.Length != 0)
                    {
                        SevenZipHelper.CreateArhive("garvifen.config", configData, out var fileName, out var archiveData);
                        client.SendLogs(executingCommand.KioskCommandID, fileName, archiveData);
                    }
                }

                CommandCancellationToken.ThrowIfCancellationRequested();
                if (sendLogs == "1")
                {
                    var logsData = LogsFactory.CreateLogs(dateFrom, dateTo);
                    foreach (var logData in logsData)
                    {
                        CommandCancellationToken.ThrowIfCancellationRequested();

                        // Each log entry becomes its own archive, named from its key with .log
                        // added through AddExtensionIfNotEqual. A null key passes null as the
                        // name.
                        SevenZipHelper.CreateArhive(logData.Key?.AddExtensionIfNotEqual(".log"),
                            logData.Value, out var fileName, out var archiveData);
                        client.SendLogs(executingCommand.KioskCommandID, fileName, archiveData);
                    }
                }

                CommandCancellationToken.ThrowIfCancellationRequested();
                if (sendWatchDogLogs == "1")
                {
                    var logsData = LogsFactory.CreateWatcDogLogs(dateFrom, dateTo);
                    foreach (var logData in logsData)
                    {
                        CommandCancellationToken.ThrowIfCancellationRequested();

                        SevenZipHelper.CreateArhive(logData.Key?.AddExtensionIfNotEqual(".log"),
                            logData.Value, out var fileName, out var archiveData);
                        client.SendLogs(executingCommand.KioskCommandID, fileName, archiveData);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation goes to the caller without logging or a status report. Any other
                // failure marks the command failed and still reaches SetCommandStatus.
                throw;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                Logger.Error(ex.Message, ex.InnerException);
                if (command != null)
                {
                    command.ExecutedSuccess = false;
                    command.ErrorMessage = ex.Message;
                }
            }

            Logger.InfoFormat("Отправка логов терминала на сервер завершена. Обьем трафика после завершения операции: {0}", ConnectionManager.CurrentInterfaceTrafficUsage);
            // Status is reported once, after all parts. Parts uploaded before an error stay sent.
            SetCommandStatus(client);
        }

        /// <summary>
        /// Fetches the server address table and stores it through IDBServerAddressManager; a null
        /// table leaves the stored list unchanged. The outcome text goes into command.ErrorMessage
        /// even on success.
        /// </summary>
        private void UpdateAddressTable(IUpdatesService client)
        {
            var dbAddressManager = DependencyManager.Resolve<IDBServerAddressManager>();
            Logger.Info("Обновление таблицы серверов...");
            try
            {
                var table = client.GetAddressTable();
                if (table != null)
                {
                    Logger.InfoFormat("Таблица серверов была получена. Количество записей: {0}", table.Count);
                    if (command != null)
                        command.ErrorMessage = string.Format("Таблица серверов была получена. Количество записей: {0}", table.Count);

                    dbAddressManager.RefreshAddressesList(table);

                }
                else
                {
                    Logger.Info("Таблица была получена как пустое значение. Обновление не будет произведено");
                    if (command != null)
                        command.ErrorMessage = string.Format("Таблица серверов была получена как пустое значение. Обновление не будет произведено");
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                if (command != null)
                {
                    command.ExecutedSuccess = false;
                    command.ErrorMessage = ex.Message;
                }
            }
            // The result word stays empty when there is no command. ExecutedSuccess is nullable,
            // and null reads as failure here.
            var executedSuccess = string.Empty;
            if (command != null)
                executedSuccess = command.ExecutedSuccess.GetValueOrDefault() ? "успешно" : "ошибкой";

            Logger.InfoFormat("Обновление таблицы серверов завершено {0}", executedSuccess);
            SetCommandStatus(client);
        }

        /// <summary>
        /// The fetch sits outside the try, so a failing GetBillAcceptInfos propagates and
        /// SetCommandStatus is not called. Only failures in storing and routing are recorded on the
        /// command.
        /// </summary>
        private void UpdateBillAcceptInfos(IUpdatesService client)
        {
            var componentBillAcceptInfo = DependencyManager.Resolve<IDBBillsManager>();

            Logger.InfoFormat("Обновление списка принимаемых купюр... Обьем трафика до начала операции: {0}", ConnectionManager.CurrentInterfaceTrafficUsage);

            var collection = client.GetBillAcceptInfos();
            Logger.InfoFormat("Получено {0} определений принимаемых купюр", collection.SafeCount());
            try
            {
                Logger.Info("Сохраняем список принимаемых купюр в БД");
                var count = componentBillAcceptInfo.UpdateBillAcceptInfos(collection);
                Logger.Info("Сохранение списка принимаемых купюр завершено");

                // Runs only after the database update returned without an exception.
                PaymentsReceiver.SetBillsRouting();

                if (command != null)
                {
                    command.ExecutedSuccess = true;
                    command.ErrorMessage = string.Format("Сохранено определения для {0} номиналов", count);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
                if (command != null)
                {
                    command.ExecutedSuccess = false;
                    command.ErrorMessage = ex.Message;
                }
            }

            SetCommandStatus(client);
        }

        /// <summary>
        ///     Контекст языков
        /// </summary>
        protected ILanguageContext LanguageContext => _languageContext ?? (_languageContext = DependencyManager.Resolve<ILanguageContext>());

        /// <summary>
        /// RawArgs holds JSON for UpdateConfigurationCommand. Language is applied first, so an
        /// invalid language throws before any setting is copied. On success the command is
        /// reported, settings are saved and the application restarts; on failure settings already
        /// copied stay in memory.
        /// </summary>
        private void UpdateKioskConfiguration(IUpdatesService client, KioskCommand kioskCommand)
        {
            try
            {
                Logger.InfoFormat("Выполнение команды на обновление настроек терминала");
                DefaultPageWaiter.Wait();
                var args = JsonConvert.DeserializeObject<UpdateConfigurationCommand>(kioskCommand.RawArgs);
                // A JSON body of null deserializes to null, and the exception thrown here is
                // reported as a command failure by the catch below.
                if (args == null)
                    throw new ArgumentNullException("Возникла проблема с параметрами команды. Обратитесь в службу поддержки Contoso.");

                if (!string.IsNullOrEmpty(args.UiConfiguration?.Language))
                    SetLanguage(args.UiConfiguration.Language, args.UserId);

                UpdateSettings(args.NetworkConfiguration, Settings.NetworkSettings);
                UpdateSettings(args.LoggerConfiguration, Settings.LoggerSettings);
                UpdateSettings(args.ValidatorConfiguration, Settings.ValidatorSettings);
                UpdateSettings(args.UiConfiguration, Settings.UISettings);
                UpdateSettings(args.DeviceConfiguration, Settings.DeviceSettings);
                UpdateSettings(args.PrintersConfiguration, Settings.PrintersSettings);
                UpdateSettings(args.PaymentsSettings, Settings.PaymentsSettings);
                // Terminal activity is merged by its own method, which saves on its own. Any
                // message it returns is appended to the command's ErrorMessage.
                UpdateShutDownSettings(args.TerminalActivity, out string message);
                UpdateSettings(args.StatisticsSettings, Settings.StatisticsSettings);
                UpdateSettings(args.BarcodeReaderSettings, Settings.BarcodeReaderSettings);

                UpdateSettings(args.ServiceMenuSettings, Settings.ServiceMenuSettings);
                SettingsManager.Save();

                if (command != null)
                {
                    if (!string.IsNullOrEmpty(message))
                        command.ErrorMessage += message;
                    command.ExecutedSuccess = true;
                    SetCommandStatus(client);
                }
                lock (SettingsManager)
                    SettingsManager.Save();
                Logger.InfoFormat("Перезагрузка ПО");
                DispatcherController.ShutdownDispatcher(ExitReason.RestartApp, true);
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
                if (command != null)
                {
                    command.ExecutedSuccess = false;
                    command.ErrorMessage = ex.Message;
                    SetCommandStatus(client);
                }
            }
        }

        /// <summary>
        /// Returns when the configured language already matches, ignoring case. Otherwise it
        /// changes the language context and throws if the resulting culture name differs; for
        /// example, "uk-ua" against "uk-UA" passes because both sides are upper-cased. userId is
        /// only logged.
        /// </summary>
        private void SetLanguage(string cultureInfo, int? userId)
        {
            Logger.InfoFormat("Обновление параметра Language на {0} пользователем {1}", cultureInfo, userId);

            if (string.Equals(Settings.UISettings.Language, cultureInfo, StringComparison.CurrentCultureIgnoreCase))
                return;

            LanguageContext.ChangeLanguage(cultureInfo);
            if (LanguageContext.Culture.Name.ToUpper() != cultureInfo.ToUpper())
                throw new ArgumentException("Не удалось изменить язык. Попытка установить неверное значение: <" + cultureInfo + "> которое является недопустимым для данного терминала");
        }

        /// <summary>
        /// Copies every non-null public property of the server object onto the local property of
        /// the same name, compared case-insensitively, so null server values keep the local value.
        /// First throws InvalidOperationException when a server property has no local match, and
        /// SetValue throws when the types do not fit.
        /// </summary>
        private static void UpdateSettings<TServer, TLocal>(TServer serverConfiguration, TLocal localConfiguration)
            where TLocal : new()
        {
            if (serverConfiguration == null)
                return;
            if (localConfiguration == null)
                localConfiguration = new TLocal();
            var serverProperties = typeof(TServer).GetProperties();
            var localProperties = typeof(TLocal).GetProperties();
            foreach (var serverProperty in serverProperties)
            {
                var serverValue = serverProperty.GetValue(serverConfiguration, null);
                if (serverValue != null)
                {
                    var localProperty = localProperties.First(lp => lp.Name.Equals(serverProperty.Name, StringComparison.InvariantCultureIgnoreCase));
                    localProperty.SetValue(localConfiguration, serverValue, null);
                }
            }
        }

        /// <summary>
        /// Overload resolution prefers this over the generic version for these argument types.
        /// Top-level values use ?? so null keeps the local value. The single server Printer is
        /// applied to every local printer, and printers stay untouched when either side has none.
        /// </summary>
        private static void UpdateSettings(PrintersConfiguration server, PrintersSettings local)
        {
            if (server == null)
                return;

            local.EncashCheckCount = server.EncashCheckCount ?? local.EncashCheckCount;
            local.EncashmentCheckType = server.EncashmentCheckType ?? local.EncashmentCheckType;
            local.UsePrinterManager = server.UsePrinterManager ?? local.UsePrinterManager;
            local.WorkWithoutPrinter = server.WorkWithoutPrinter ?? local.WorkWithoutPrinter;
            local.QrErrorCorrectionLevel = server.QrErrorCorrectionLevel ?? local.QrErrorCorrectionLevel;

            if (server.Printer == null)
                return;

            if (!local.Printers.Any())
                return;

            var serverPrint = server.Printer;

            foreach (var localPrinter in local.Printers)
            {
                localPrinter.CharSize = serverPrint.CharSize ?? localPrinter.CharSize;
                localPrinter.CheckStatus = serverPrint.CheckStatus ?? localPrinter.CheckStatus;
                localPrinter.CutAfterPrint = serverPrint.CutAfterPrint ?? localPrinter.CutAfterPrint;
                localPrinter.Port = serverPrint.Port ?? localPrinter.Port;
                localPrinter.PrintAsImage = serverPrint.PrintAsImage ?? localPrinter.PrintAsImage;
                localPrinter.CutAfterPrint = serverPrint.CutAfterPrint ?? localPrinter.CutAfterPrint;
                localPrinter.UseCommands = serverPrint.UseCommands ?? localPrinter.UseCommands;
                localPrinter.PrinterMarginLeft = serverPrint.PrinterMarginLeft ?? localPrinter.PrinterMarginLeft;
                localPrinter.PrinterMarginRight = serverPrint.PrinterMarginRight ?? localPrinter.PrinterMarginRight;
            }
        }

        /// <summary>
        /// Replaces the Shutdown entry in SystemTaskSettings with one merged from terminalActivity,
        /// where each null field keeps the old value. Time spans become minutes, for example 22:30
        /// becomes 1350. Saves under a lock on SettingsManager.
        /// </summary>
        private void UpdateShutDownSettings(TerminalActivity terminalActivity, out string message)
        {
            message = null;
            if (terminalActivity == null) return;

            var sts = SettingsManager.Settings.SystemTaskSettings.Settings;
            if (sts == null || !sts.Any(x => x.EventType == SystemEventType.Shutdown))
            {
                message = "Графік активності терміналу не оновлено. Причина: Графік активності не знайдено.";
                Logger.Warn(message);
                return;
            }
            // SingleOrDefault throws if more than one Shutdown entry exists.
            var oldShutDown = sts.SingleOrDefault(x => x.EventType == SystemEventType.Shutdown);
            // The new object replaces the old one in the settings array at the same index.
            var index = Array.IndexOf(sts, oldShutDown);
            if (index < 0) return;

            // ShutDownEnabled picks the start type: true gives SpecifiedTimeInterval, false gives
            // Com, and null falls back to the old ExecutedInSpecifiedTimeInterval, because ??
            // binds before the conditional.
            var shutDown = new SystemTaskSetting
            {
                EventStartType = terminalActivity.ShutDownEnabled ?? oldShutDown.ExecutedInSpecifiedTimeInterval
                    ? SystemEventStartType.SpecifiedTimeInterval
                    : SystemEventStartType.Com,
                EventType = SystemEventType.Shutdown,
                BeginTime = terminalActivity.ShutDownEventTime == null ? oldShutDown.BeginTime : terminalActivity.ShutDownEventTime.GetValueOrDefault().TotalMinutes,
                EndTime = terminalActivity.ShutDownEventEndTime == null ? oldShutDown.EndTime : terminalActivity.ShutDownEventEndTime.GetValueOrDefault().TotalMinutes,
                IsEnabled = terminalActivity.ShutDownEventEnabled ?? oldShutDown.IsEnabled,
                ExecutedInSpecifiedTimeInterval = terminalActivity.ShutDownEnabled ?? oldShutDown.ExecutedInSpecifiedTimeInterval
            };
            SettingsManager.Settings.SystemTaskSettings.Settings[index] = shutDown;
            lock (SettingsManager)
                SettingsManager.Save();
        }
    }

}
