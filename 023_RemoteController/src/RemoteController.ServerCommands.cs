using System;
using System.Deployment.Application;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.ServiceModel;
using System.Threading;
using AuthorizeLocker;
using ICSharpCode.SharpZipLib.Zip;
using Interfaces;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Kiosk;
using Garvifen.BusinessObjects.PR;
using Garvifen.TerminalServer.UpdatesService;
using Settings = SettingsConfig.Settings;
using Utilities;
using Gma.QrCodeNet.Encoding;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

namespace RemoteController
{
    internal partial class RemoteController : IRemoteController, IInitializable
    {
        private void ExecuteServerCommands()
        {
            // Runs only after both the connect delay and the command-fetch delay have passed.
            if (this._nextConnectDate >= DateTime.Now ||
                this._nextGetCommands >= DateTime.Now)
            {
                return;
            }

            // CancelCommand refuses requests while this is false. It becomes true only around the
            // command loop below.
            _isExecutingServerCommands = false;

            lock (_cancelCommandLock)
            {
                // Drops a cancel request left from an earlier pass. Otherwise the first command of
                // this pass would be skipped as cancelled.
                _cancelCommandMessage = null;
            }

            using (var client = ConnectionManager.UpdatesService)
            {
                Logger.InfoFormat("Выход на связь...Обьем трафика до начала операции: {0}", ConnectionManager.CurrentInterfaceTrafficUsage);

                DownloadBasicData(client);

                // The account name and SID string of the process identity are sent. Both stay null
                // if no identity is returned.
                var user = WindowsIdentity.GetCurrent();

                var args = new PlannedConnectArgs(CassetteManager.LastOpenCassetteId)
                {
                    KioskTimeUtc = DateTime.UtcNow,
                    ComputerInfo = _computerInfo.CurrentData,
                    LastTouchDate = this._touchTime,
                    MachineName = user?.Name,
                    UserId = user != null && user.User != null ? user.User.Value : null
                };

                string newBalance = null;
                string cellData = null;
                string phoneNumber = null;

                var currentInterface = ConnectionManager.CurrentInterface;

                if (currentInterface != null)
                {
                    Logger.Info("Отримуємо дані з NetworkInterface...");

                    args.SignalQuality = currentInterface.SignalQuality;

                    args.ModemSignalQuality = currentInterface.SignalQuality;

                    newBalance = currentInterface.Balance;

                    cellData = currentInterface.LocationData;

                    phoneNumber = currentInterface.PhoneNumber;

                    Logger.Info("Отримання даних з NetworkInterface завершено.");
                }


                // Balance and cell data are sent only when they differ from the last value sent,
                // including a change to null. Unchanged values leave the argument fields unset.
                if (_savedBalance != newBalance)
                {
                    args.Balance = newBalance;

                    _savedBalance = newBalance;
                }

                if (_savedCellData != cellData)
                {
                    args.CellData = cellData;

                    _savedCellData = cellData;
                }
                // The phone number is sent only when it is non-empty and new. An empty value never
                // overwrites the saved one.
                if (!string.IsNullOrEmpty(phoneNumber) && (_phoneNumber != phoneNumber))
                {
                    args.PhoneNumber = phoneNumber;

                    _phoneNumber = phoneNumber;
                }

                if (Settings.DeviceSettings.UsePosTerminal)
                {
                    FillPosData(args);
                }

                // Snapshot taken before the connect. It is cleared either by the matching server
                // command or by the pending-update step at the end of the idle branch.
                _needUpdateVirtualTokensBinsList = NeedUpdateVirtualTokensBinsList;

                CertificateManager.SafeSendPaymentSignKey();

                PlannedConnectResult result = null;

                try
                {
                    result = client.DoPlannedConnect(args);
                    if (result == null)
                    {
                        // A null result is handled the same as a failed call.
                        throw new Exception("DoPlannedConnect повернув null.");
                    }
                }
                catch (Exception)
                {
                    // On any failure the permission to take payments falls back to
                    // AllowOfflineWork, and the next attempt is set PingFrequencyAfterError
                    // seconds from now. The exception is rethrown, so _nextGetCommands,
                    // _abortiveAttemptsCount and the first-run flag at the end of this method stay
                    // unchanged.
                    serverAllowReceivePayments = AllowOfflineWork;
                    _nextPlannedConnect = this._nextConnectDate = DateTime.Now
                        .AddSeconds(PingFrequencyAfterError);

                    Logger.Error("Не вдалося отримати PlannedConectResult. Переводимо термінал у неробочий стан.");
                    Logger.Warn(String.Format("Наступний вихід на зв'язок: {0:HH:mm:ss}", _nextPlannedConnect));

                    throw;
                }

                Logger.InfoFormat("Выход на связь успешен. Обьем трафика после завершения операции: {0}",
                    ConnectionManager.CurrentInterfaceTrafficUsage);

                if (result.CommandsCount > 0)
                {
                    Logger.InfoFormat("Количество не выполненных команд на сервере: {0}", result.CommandsCount);
                }

                ServerMessage = result.AllowReceivePaymentsDescrition;

                if (!string.IsNullOrEmpty(result.AllowReceivePaymentsDescrition))
                {
                    Logger.WarnFormat("Получено сообщение с сервера: {0}.", result.AllowReceivePaymentsDescrition);
                }

                if (result.AllowReceivePayments)
                {
                    if ((((Interfaces.DB.IDBKioskDeviceManager)EventManager).KioskDevices == null)
                        && PaymentsReceiver.ErrorType == PR_ERROR_TYPE.TYPE_PRIVIP_MISSED)
                    {
                        PaymentsReceiver.SetErrorType(PR_ERROR_TYPE.TYPE_PRIVIP_MISSED, false, true);
                    }

                    Logger.InfoFormat("Сервер разрешил принимать платежи на этом терминале.");
                }
                else
                {
                    Logger.WarnFormat("Сервер запретил принимать платежи на этом терминале. Терминал будет переведен в нерабочее состояние.");
                }

                // Assigned before CheckReceivePaymentsInternal so that, on the first pass, the
                // check sees the permission just received.
                serverAllowReceivePayments = result.AllowReceivePayments;

                if (_isFirstRunExecuteServerCommands && ForceTransitionToServices)
                {
                    CheckReceivePaymentsInternal();
                }

                // Every WaitOne(500) waits up to half a second and returns true at once if
                // controllerEvent is signalled, which stops further work. With N commands the
                // gates here, at the loop head and after each command add up to 2N waits. For
                // example, 3 commands spend about 3 s waiting.
                if ((result.CommandsCount > 0)
                    && (false == controllerEvent.WaitOne(500)))
                {
                    _isExecutingServerCommands = true;
                    Logger.Info("Запуск роботы потока StatusSender.");

                    _pauseCommandExecutingEvent.Set();

                    Logger.InfoFormat("Получение команды с сервера... Обьем трафика до начала операции: {0}",
                        ConnectionManager.CurrentInterfaceTrafficUsage);
                    command = client.GetCommand();
                    if (command == null)
                    {
                        Logger.Warn("Сервер повернув пусту команду, виконання команди неможливе.");
                    }
                    Logger.InfoFormat("Получение команды с сервера завершено. Обьем трафика после завершения операции: {0}",
                        ConnectionManager.CurrentInterfaceTrafficUsage);

                    // The loop stops when the count reaches zero, the server returns no command,
                    // or controllerEvent is signalled.
                    while ((result.CommandsCount > 0) && (command != null)
                        && (false == controllerEvent.WaitOne(500)))
                    {
                        Logger.InfoFormat("Получена команда с сервера #{0}. Идентификатор команды: {1}",
                            command.KioskCommandID, command.CommandID);
                        command.ErrorMessage = null;
                        command.ExecutedSuccess = true;
                        // Cleared for each command. The background cancel sender writes the id of
                        // the command whose cancel status it delivered, so an id left from an
                        // earlier command must not carry over.
                        _cancelStatusSentCommandId = 0;

                        // A request stored while no cancellation scope was active applies to this
                        // command. The command is reported as cancelled and its handler never
                        // runs.
                        var cancellationMessage = TakeCancelCommandMessage();
                        if (cancellationMessage != null)
                        {
                            ApplyCommandCancellation(client, cancellationMessage);
                        }
                        else
                        {
                            try
                            {
                                using (StartCommandCancellation())
                                {
                                switch (command.CommandID)
                                {
                                    case (int)Enu_Command.UpdateSoftware:
                                        if (UpdateSoftware(client))
                                        {
                                            // Setting the count to 0 ends the loop. The decrement
                                            // below takes it to -1, which fails the "> 0" checks,
                                            // so no further command is fetched after an update
                                            // that returned true.
                                            result.CommandsCount = 0;
                                        }
                                        break;
                                    case (int)Enu_Command.RestartSoftware:
                                        RestartSoftware(client);
                                        // As with the update: after a restart no later command is
                                        // fetched in this pass.
                                        result.CommandsCount = 0;
                                        break;
                                    case (int)Enu_Command.RebootOS:
                                        RestartOS(client);
                                        result.CommandsCount = 0;
                                        break;
                                    case (int)Enu_Command.UpdateServicesInfo:
                                        ExecuteRequiredCommand(UpdateServices, client);
                                        // The pending flag is cleared so the idle branch of a
                                        // later pass does not repeat an update the server already
                                        // requested.
                                        _needUpdateServicesInfo = false;
                                        break;
                                    case (int)Enu_Command.UpdateUsers:
                                        ExecuteRequiredCommand(UpdateUsers, client);
                                        _needUpdateUsers = false;
                                        break;
                                    case (int)Enu_Command.UpdateKioskProperties:
                                        ExecuteRequiredCommand(UpdateKioskProperties, client);
                                        _needUpdateKioskProperties = false;
                                        // Properties are reread right after they are downloaded,
                                        // so the new values take effect in this pass.
                                        ReadKioskProperties();
                                        break;
                                    case (int)Enu_Command.UpdatePlayList:
                                        ExecuteRequiredCommand(UpdatePlayList, client);
                                        break;
                                    case (int)Enu_Command.DownloadFiscalLogs:
                                        ExecuteRequiredCommand(SendLogsToServer, client, command);
                                        break;
                                    case (int)Enu_Command.DownloadFilm:
                                        ExecuteRequiredCommand(DownloadFilm, client);
                                        break;
                                    case (int)Enu_Command.UpdateAddressList:
                                        ExecuteRequiredCommand(UpdateAddressTable, client);
                                        break;
                                    case (int)Enu_Command.UpdateStatistic:
                                        ExecuteRequiredCommand(UpdateStatisticsTypes, client);
                                        _needUpdateStatistic = false;
                                        break;
                                    case (int)Enu_Command.UpdateLanguages:
                                        ExecuteRequiredCommand(UpdateLanguages, client);
                                        break;
                                    case (int)Enu_Command.ClearServerRequests:
                                        ExecuteRequiredCommand(ClearCachedRequests, client);
                                        break;
                                    case (int)Enu_Command.DownloadBanners:
                                        ExecuteRequiredCommand(DownloadBanners, client, command);
                                        break;
                                    case (int)Enu_Command.UpdateSurveys:
                                        ExecuteRequiredCommand(UpdateSurvey, client);
                                        break;
                                    case (int)Enu_Command.PerformRemoteEncashment:
                                        ExecuteRequiredCommand(PerformRemoteEncashment, client, command);
                                        break;
                                    case (int)Enu_Command.ShutdownOs:
                                        ShutdownOS(client, command);
                                        break;
                                    case (int)Enu_Command.UpdateBillAcceptInfos:
                                        ExecuteRequiredCommand(UpdateBillAcceptInfos, client);
                                        break;
                                    case (int)Enu_Command.GenerateCertificates:
                                        ExecuteRequiredCommand(GenerateCertificate, client, command);//Создание сертификата
                                        break;
                                    case (int)Enu_Command.ExecuteQuery:
                                        ExecuteRequiredCommand(ExecuteQuery, client);
                                        break;
                                    case (int)Enu_Command.UpdateSurveysWithId:
                                        ExecuteRequiredCommand(UpdateSurvey, client);
                                        break;
                                    case (int)Enu_Command.UpdateEnableRoute:
                                        ExecuteRequiredCommand(UpdateEnableRoute, client, command);//Включение/отключение маршрутов
                                        break;
                                    case (int)Enu_Command.UpdateSkin:
                                        ExecuteRequiredCommand(UpdateSkin, client, command);//Обновление скина
                                        break;
                                    case (int)Enu_Command.UpdateCultures:
                                        ExecuteRequiredCommand(UpdateCulture, client, command);// Обновление языка
                                        break;
                                    case (int)Enu_Command.DisableAuтhorizationLock:
                                        ExecuteRequiredCommand(DisableAuthorizationLock, client, command);
                                        break;
                                    case (int)Enu_Command.UpdateVirtualPortSecurity:
                                        ExecuteRequiredCommand(UpdateVirtualPortSecurity, client);
                                        break;
                                    case (int)Enu_Command.ReinitializeValidator:
                                        ExecuteRequiredCommand(ReinitializeValidator, client, command);
                                        break;
                                    case (int)Enu_Command.UpdateKioskConfiguration:
                                        ExecuteRequiredCommand(UpdateKioskConfiguration, client, command);
                                        break;
                                    case (int)Enu_Command.EnableFirewall:
                                        ExecuteRequiredCommand(EnableFirewall, client, command);
                                        break;
                                    case (int)Enu_Command.PosSettlement:
                                        ExecuteRequiredCommand(PosSettlement, client, command);
                                        break;
                                    case (int)Enu_Command.DownloadMultimedia:
                                        ExecuteRequiredCommand(DownloadMultimedia, client, command);
                                        break;
                                    case (int)Enu_Command.UpdatePaymentMethods:
                                        ExecuteRequiredCommand(UpdatePaymentMethods, client);
                                        break;
                                    case (int)Enu_Command.CompileAndRunCode:
                                        ExecuteRequiredCommand(CompileAndRunNetCode, client, command);
                                        break;
                                    case (int)Enu_Command.StopApp:
                                        ExecuteRequiredCommand(StopApp, client);
                                        break;
                                    case (int)Enu_Command.UpdateDetailsDictionary:
                                        ExecuteRequiredCommand(UpdateDetailsDictionary, client);
                                        break;
                                    case (int)Enu_Command.UpdateUiResources:
                                        ExecuteRequiredCommand(UpdateUiResources, client, command);
                                        break;
                                    case (int)Enu_Command.UpdateNfcSettings:
                                        ExecuteRequiredCommand(UpdateNfcSettings, client, command);
                                        break;
                                    case (int)Enu_Command.ReinitializePrinters:
                                        ExecuteRequiredCommand(ReinitializePrinters, client);
                                        break;
                                    case (int)Enu_Command.ClearDnsCache:
                                        ExecuteRequiredCommand(ClearDnsCache, client);
                                        break;
                                    case (int)Enu_Command.UpdateTerminalActivitySettings:
                                        ExecuteRequiredCommand(UpdateTerminalActivitySettings, client, command);
                                        break;
                                    case (int)Enu_Command.RunCmdCommand:
                                        ExecuteRequiredCommand(RunCmdCommand, client, command);
                                        break;
                                    case (int)Enu_Command.ExecuteExeFile:
                                        ExecuteRequiredCommand(RunExeFile, client, command);
                                        break;
                                    case (int)Enu_Command.UpdateAdFiles:
                                        ExecuteRequiredCommand(UpdateAd, client, command);
                                        break;
                                    case (int)Enu_Command.CreateNewDB:
                                        ExecuteRequiredCommand(CreateNewDBCommand, client, command);
                                        break;
                                    case (int)Enu_Command.GenerateNewPaymentSignKeys:
                                        ExecuteRequiredCommand(GenerateNewPaymentSignKeys, client);
                                        break;
                                    case (int)Enu_Command.UpdateVirtualTokensBinsList:
                                        ExecuteRequiredCommand(UpdateVirtualTokensBinsList, client);
                                        _needUpdateVirtualTokensBinsList = false;
                                        break;
                                    case (int)Enu_Command.UpdateService:
                                        ExecuteRequiredCommand(UpdateService, client, command);
                                        break;
                                    case (int)Enu_Command.ApplyConfigFileFromServer:
                                        ExecuteRequiredCommand(ApplyConfigFileFromServer, client, command);
                                        break;
                                    case (int)Enu_Command.DisableFirewall:
                                        ExecuteRequiredCommand(DisableFirewall, client, command);
                                        break;
                                    case (int)Enu_Command.ClearDependencyCache:
                                        ExecuteRequiredCommand(ClearDependencyCache, client, command);
                                        break;
                                    case (int)Enu_Command.UpdateTerminalEvaluationSettings:
                                        ExecuteRequiredCommand(UpdateTerminalEvaluationSettings, client, command);
                                        break;
                                    case (int)Enu_Command.UpdateWatchdogCommand:
                                        ExecuteRequiredCommand(UpdateWatchdogCommand, client, command);
                                        break;
                                    case (int)Enu_Command.CheckDiskCommand:
                                        ExecuteRequiredCommand(CheckDiskCommand, client, command);
                                        break;
                                    case (int)Enu_Command.MoveBillsFromPayoutToStacker:
                                        ExecuteRequiredCommand(MoveBillsFromPayoutToStacker, client, command);
                                        break;
                                    case (int)Enu_Command.RunATCommand:
                                        ExecuteRequiredCommand(RunATCommand, client, command);
                                        break;
                                    case (int)Enu_Command.RegenerateKioskCertificate:
                                        ExecuteRequiredCommand(RegenerateKioskCertificate, client, command);
                                        break;
                                    case (int)Enu_Command.ImportCertificates:
                                        ExecuteRequiredCommand(ImportCertificates, client, command);
                                        break;   
                                    // Unknown ids are still reported, as failed and with a UTC
                                    // time, so every fetched command gets a status.
                                    default:
                                        Logger.Warn("Неизвестная команда");

                                        command.ExecutedTime = DateTime.UtcNow;
                                        command.ExecutedSuccess = false;
                                        client.SetCommandStatus(command);
                                        break;
                                }
                            }
                            }
                            catch (OperationCanceledException)
                            {
                                // The handler observed the token and threw. The stored message is
                                // used if the user's request is still there; otherwise the default
                                // text is used. Either way the command is reported to the server
                                // as failed with that text.
                                ApplyCommandCancellation(client, TakeCancelCommandMessage() ?? CancelMessageDefault);
                            }
                            finally
                            {
                                // Runs after every command, whether it finished, failed or was
                                // cancelled. A cancel request that arrives after the handler
                                // returned is dropped here, so it cannot cancel the next command
                                // fetched in this loop.
                                TakeCancelCommandMessage();
                            }
                        }

                        // The count is decremented for cancelled and executed commands alike.
                        result.CommandsCount--;

                        if ((result.CommandsCount > 0)
                            && (false == controllerEvent.WaitOne(500)))
                        {
                            Logger.InfoFormat("Получение команды с сервера... Обьем трафика до начала операции: {0}",
                                ConnectionManager.CurrentInterfaceTrafficUsage);
                            command = client.GetCommand();
                            if (command == null)
                            {
                                Logger.Warn("Сервер повернув пусту команду, виконання команди неможливе.");
                            }
                            Logger.InfoFormat("Получение команды с сервера завершено. Обьем трафика после завершения операции: {0}",
                                ConnectionManager.CurrentInterfaceTrafficUsage);
                        }
                    }

                    _isExecutingServerCommands = false;
                }
                else
                {
                    // No command is current in this branch.
                    command = null;

                    // Pending updates run only in a pass with no server commands. Each flag is
                    // cleared after its update, and each step first waits up to 500 ms and is
                    // skipped if controllerEvent is signalled.
                    if (_needUpdateAddressList && (false == controllerEvent.WaitOne(500)))
                    {
                        ExecuteRequiredCommand(UpdateAddressTable, client);
                        _needUpdateAddressList = false;
                    }

                    if (_needUpdateUsers && (false == controllerEvent.WaitOne(500)))
                    {
                        ExecuteRequiredCommand(UpdateUsers, client);
                        _needUpdateUsers = false;
                    }

                    if (_needUpdateKioskProperties && (false == controllerEvent.WaitOne(500)))
                    {
                        ExecuteRequiredCommand(UpdateKioskProperties, client);
                        _needUpdateKioskProperties = false;
                        ReadKioskProperties();
                    }

                    if (_needUpdateDefLeng && (false == controllerEvent.WaitOne(500)))
                    {
                        ExecuteRequiredCommand(UpdateLanguages, client);
                        _needUpdateDefLeng = false;
                    }

                    if (_needUpdateServicesInfo && (false == controllerEvent.WaitOne(500)))
                    {
                        ExecuteRequiredCommand(UpdateServices, client);
                        _needUpdateServicesInfo = false;
                    }

                    if (_needUpdatePlayList && (false == controllerEvent.WaitOne(500)))
                    {
                        ExecuteRequiredCommand(UpdatePlayList, client);
                        _needUpdatePlayList = false;
                    }

                    if (_needUpdateStatistic && (false == controllerEvent.WaitOne(500)))
                    {
                        ExecuteRequiredCommand(UpdateStatisticsTypes, client);
                        _needUpdateStatistic = false;
                    }

                    if (_needUpdateSurveys && (false == controllerEvent.WaitOne(500)))
                    {
                        ExecuteRequiredCommand(UpdateSurvey, client);
                        _needUpdateSurveys = false;
                    }

                    if (_needUpdateBillAcceptInfos && (false == controllerEvent.WaitOne(500)))
                    {
                        ExecuteRequiredCommand(UpdateBillAcceptInfos, client);
                        _needUpdateBillAcceptInfos = false;
                    }

                    if (_needUpdatePaymentMethods && (false == controllerEvent.WaitOne(500)))
                    {
                        ExecuteRequiredCommand(UpdatePaymentMethods, client);
                        _needUpdatePaymentMethods = false;
                    }

                    if (_needUpdateDetailsDictionary && (false == controllerEvent.WaitOne(500)))
                    {
                        ExecuteRequiredCommand(UpdateDetailsDictionary, client);
                        _needUpdateDetailsDictionary = false;
                    }

                    // This step has no controllerEvent gate, so it runs whenever the flag is set.
                    if (_needUpdateVirtualTokensBinsList)
                    {
                        ExecuteRequiredCommand(UpdateVirtualTokensBinsList, client);
                        _needUpdateVirtualTokensBinsList = false;
                    }
                }
                // Applied in both branches, from the result of this pass.
                SetTechnicalBreaks(result.TechnicalBreaksServices);
            }

            // Reached only after a successful connect. The next command fetch is then scheduled
            // pingFrequency seconds ahead.
            _abortiveAttemptsCount = 0;

            this._nextGetCommands = DateTime.Now.AddSeconds(pingFrequency);

            _isFirstRunExecuteServerCommands = false;
        }

        #region Обработка отмены команд с сервера

        /// <summary>
        /// Токен отмены текущей команды.
        /// </summary>
        private CancellationToken CommandCancellationToken
        {
            // Read under the same lock that replaces the source, so callers get the token of the
            // most recent source.
            get
            {
                lock (_cancelCommandLock)
                {
                    return _commandToken;
                }
            }
        }

        /// <summary>
        /// Отменяет выполнение текущей команды с сервера по запросу пользователя.
        /// </summary>
        public bool CancelCommand(int? userId, string userLogin)
        {
            // Returns false when no command loop is running, and true once the request has been
            // stored.
            if (!_isExecutingServerCommands)
            {
                return false;
            }

            var message = CancelMessageDefault;
            // A user id of 0 counts as absent. For example, id 5 with no login gives the default
            // text followed by " (ID: 5, логін: -)".
            bool hasUserId = userId.HasValue && userId.Value != 0;
            if (hasUserId || !String.IsNullOrEmpty(userLogin))
            {
                message = String.Concat(message, " (ID: ", hasUserId ? userId.Value.ToString() : "-",
                    ", логін: ", String.IsNullOrEmpty(userLogin) ? "-" : userLogin, ")");
            }
            Logger.WarnFormat("Отримано запит на скасування команди: {0}", message);

            KioskCommand cancelledCommand = null;
            // The message is stored even when no handler is running, so a command fetched next in
            // this loop is skipped. The current command is read under the lock together with the
            // source, so the status that is sent belongs to the command being cancelled.
            lock (_cancelCommandLock)
            {
                _cancelCommandMessage = message;
                if (_commandCts != null)
                {
                    cancelledCommand = command;
                    _commandCts.Cancel();
                }
            }

            // The status is sent only if a handler was running. Otherwise the stored message is
            // handled when the next command is taken.
            if (cancelledCommand != null)
            {
                SendCancelStatusAsync(cancelledCommand, message);
            }

            return true;
        }

        /// <summary>
        /// Отправляет на сервер статус отмены команды сразу, в фоновом потоке,
        /// не дожидаясь завершения обработчика команды.
        /// </summary>
        private void SendCancelStatusAsync(KioskCommand cancelledCommand, string message)
        {
            // A separate copy is sent, so fields the handler changes on the shared command later
            // do not alter this status.
            var status = new KioskCommand
            {
                KioskCommandID = cancelledCommand.KioskCommandID,
                KioskID = cancelledCommand.KioskID,
                CommandID = cancelledCommand.CommandID,
                RawArgs = cancelledCommand.RawArgs,
                ErrorMessage = message,
                ExecutedSuccess = false,
                ExecutedTime = DateTime.UtcNow
            };

            Run.OnBackgroundThread(() =>
            {
                try
                {
                    Logger.InfoFormat("Негайна відправка статусу скасування команди #{0}...", status.KioskCommandID);
                    // Uses its own service connection, because the loop's client is busy with the
                    // running handler.
                    using (var client = ConnectionManager.UpdatesService)
                    {
                        client.SetCommandStatus(status);
                    }
                    _cancelStatusSentCommandId = status.KioskCommandID;
                    Logger.InfoFormat("Статус скасування команди #{0} відправлено.", status.KioskCommandID);
                }
                catch (Exception e)
                {
                    // On failure only a log entry is written. The cancellation path in the loop
                    // still reports the command once the handler stops.
                    Logger.Error(String.Format(
                        "Не вдалося негайно відправити статус скасування команди #{0}, буде відправлено після завершення обробника.",
                        status.KioskCommandID), e);
                }
            }, retryCount: 2, priority: ThreadPriority.Normal);
        }

        /// <summary>
        /// Создаёт источник отмены для выполняемой команды и делает его токен доступным
        /// через <see cref="CommandCancellationToken"/>.
        /// </summary>
        private IDisposable StartCommandCancellation()
        {
            // Each command gets a fresh source, so a cancel from an earlier command cannot affect
            // this one.
            var source = new CancellationTokenSource();
            // Published under the lock that CancelCommand uses. A cancel therefore sees either no
            // source or this complete one.
            lock (_cancelCommandLock)
            {
                _commandCts = source;
                _commandToken = source.Token;
            }
            return new CommandCancellationScope(this, source);
        }

        /// <summary>
        /// Завершает выполнение команды как отменённой по запросу пользователя:
        /// выставляет статус команды с описанием отмены и отправляет его на сервер.
        /// </summary>
        private void ApplyCommandCancellation(IUpdatesService client, string message)
        {
            // Works on the current command field, so it must be called while that command is still
            // current.
            Logger.WarnFormat("Команду #{0} скасовано: {1}", command.KioskCommandID, message);
            command.ErrorMessage = message;
            command.ExecutedSuccess = false;

            SetCommandStatus(client);
        }

        /// <summary>
        /// Забирает сохранённое сообщение об отмене команды и сбрасывает его.
        /// </summary>
        private string TakeCancelCommandMessage()
        {
            // Read and clear happen under one lock, so each request is consumed at most once, even
            // with CancelCommand running on another thread.
            lock (_cancelCommandLock)
            {
                var message = _cancelCommandMessage;
                _cancelCommandMessage = null;
                return message;
            }
        }

        #endregion

        private void SynchronizeTime()
        {
            // Skipped while a connect is delayed, before the next daily sync, and during a
            // shutdown that involves a time change.
            if (this._nextConnectDate >= DateTime.Now ||
                this._nextTimeSynchronize >= DateTime.Now || _isShutdownWithTimeChanging)
            {
                return;
            }

            Logger.InfoFormat("Синхронизация времени с сервером... Обьем трафика до начала операции: {0}",
                ConnectionManager.CurrentInterfaceTrafficUsage);
            using (var client = ConnectionManager.UpdatesService)
            {
                DateTime today = client.SynchronizeTime();
                Logger.InfoFormat("Время на сервере: {0}", today);

                SystemTime.SYSTEMTIME st =
                    new SystemTime.SYSTEMTIME
                    {
                        year = Convert.ToInt16(today.Year),
                        month = Convert.ToInt16(today.Month),
                        day = Convert.ToInt16(today.Day),
                        hour = Convert.ToInt16(today.Hour),
                        minute = Convert.ToInt16(today.Minute),
                        second = Convert.ToInt16(today.Second),
                        milliseconds = Convert.ToInt16(today.Millisecond)
                    };

                var oldDateTime = _timeUpdateDate;
                SystemTime.SetSystemTime(ref st);

                // Taken after the clock is set, so it records the new system time.
                _timeUpdateDate = DateTime.Now;
                Logger.InfoFormat("Время предыдущей синхронизации {0}. Установленное время последней синхронизации {1}",
                    oldDateTime, _timeUpdateDate);

                Logger.Info("Синхронизация времени с сервером успешно выполнена");

                _abortiveAttemptsCount = 0;

                // Advanced only on success. If the call throws, the sync is retried on the next
                // pass.
                this._nextTimeSynchronize = DateTime.Now.AddDays(1);
            }
            Logger.InfoFormat("Синхронизация времени с сервером. Обьем трафика после завершения операции: : {0}",
                ConnectionManager.CurrentInterfaceTrafficUsage);
        }

        private void SendSoftVersion()
        {
            if (!_needSendSoftwareVersion)
            {
                return;
            }

            Logger.InfoFormat("Отсылка версии ПО на сервер... Обьем трафика до начала операции: {0}",
                ConnectionManager.CurrentInterfaceTrafficUsage);

            using (var client = ConnectionManager.UpdatesService)
            {
                string version;
                // A network-deployed install reports its deployment version, and any other install
                // reports the entry assembly version.
                if (ApplicationDeployment.IsNetworkDeployed)
                {
                    version = ApplicationDeployment.CurrentDeployment.CurrentVersion.ToString();
                }
                else
                {
                    version = Assembly.GetEntryAssembly().GetName().Version.ToString();
                }

                client.UpdateSoftwareVersion(version);
                Logger.Info("Отсылка версии ПО на сервер выполнена");

                // Cleared only after the server accepted the version, so a failed send is retried
                // on the next pass.
                _needSendSoftwareVersion = false;
            }
            Logger.InfoFormat("Отсылка версии ПО на сервер. Обьем трафика после завершения операции: {0}",
                ConnectionManager.CurrentInterfaceTrafficUsage);
        }
    }
}
