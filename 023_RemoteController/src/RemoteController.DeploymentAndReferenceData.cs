/*
 * Runs a ClickOnce self-update of the running application and reports its progress to the updates
 * service. It also refreshes local reference data from that service: statistic types, survey
 * profiles and questions, users and the virtual token bin list, and it runs a watchdog reinstall
 * command. The check-for-update handler starts the download when a newer version exists. The
 * progress and completion handlers write into a shared progress object and message log, mark the
 * current command and set UpdateEvent when the run ends, so a waiting thread can continue. The
 * reference-data methods fetch through the given client, store the data through a repository
 * resolved from DependencyManager, raise the matching updated event, write the outcome into the
 * current command and report it with SetCommandStatus.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Deployment.Application;
using System.Linq;
using System.Threading;
using log4net;
using Newtonsoft.Json;
using Garvifen.BusinessObjects.Commands;
using Garvifen.BusinessObjects.Enums;
using Garvifen.BusinessObjects.Kiosk;
using Garvifen.BusinessObjects.Survey;
using Garvifen.TerminalServer.UpdatesService;
using Utilities;
using Utilities.ExtensionHelpers;
using Interfaces;
using Interfaces.DB;
using Interfaces.DB.Enums;
using Interfaces.Statistic;
using WindowsHelper;
using WatchdogReinstaller.ClickOnceUninstaller;
using AuthorizeLocker;

namespace RemoteController
{
    /// <summary>
    /// Внешний интерфейс конечного устройства
    /// </summary>
    // ReSharper disable once RedundantExtendsListEntry
    // ReSharper disable once PartialTypeWithSinglePart
    // ReSharper disable once UnusedMember.Global
    internal partial class RemoteController : IRemoteController, IInitializable
    {
        /// <summary>
        /// Maps a deployment state to the label used in progress log lines.
        /// </summary>
        private string GetProgressString(DeploymentProgressState state)
        {
            // Any state other than the two tested here, including
            // DownloadingDeploymentInformation, falls through to the deployment manifest label.
            if (state == DeploymentProgressState.DownloadingApplicationFiles)
            {
                return "Application files";
            }
            else if (state == DeploymentProgressState.DownloadingApplicationInformation)
            {
                return "Application manifest";
            }

            return "Deployment manifest";
        }

        /// <summary>
        /// Completion handler for the ClickOnce update check. Errors and cancellation end the run
        /// here, with the command marked failed and UpdateEvent released. When no update exists,
        /// only a message is sent and the event is set, and the command's success flag is left
        /// unchanged.
        /// </summary>
        private void AdCheckForUpdateCompleted(object sender, CheckForUpdateCompletedEventArgs e)
        {
            // Error is tested before Cancelled, so a check that both failed and was cancelled
            // reports the error text.
            if (e.Error != null)
            {
                Logger.Error("Помилка під час оновлення: " + e.Error.Message, e.Error);
                SendMessageToUpdateSoftwareProgress(e.Error.Message);
                inUpdateProcess = false;
                command.ExecutedSuccess = false;
                UpdateEvent.Set();
                return;
            }

            if (e.Cancelled)
            {
                SendMessageToUpdateSoftwareProgress("Оновлення скасоване");
                inUpdateProcess = false;
                command.ExecutedSuccess = false;
                UpdateEvent.Set();
                return;
            }

            if (e.UpdateAvailable)
            {
                // The version is kept so the completion handler can put it into its success log
                // and progress message.
                _availableVersion = e.AvailableVersion.ToString();
                Logger.Info($"Доступне оновлення Версія: {e.AvailableVersion}. Встановлюємо оновлення...");
                // UpdateEvent is not set on this path. It is signalled later by AdUpdateCompleted,
                // or by the catch block in BeginUpdate if starting the download throws.
                BeginUpdate();
            }
            else
            {
                SendMessageToUpdateSoftwareProgress("Оновлення відсутні.");
                UpdateEvent.Set();
            }
        }

        /// <summary>
        /// Starts the asynchronous ClickOnce download and install. The inUpdateProcess flag makes a
        /// second call return at once while a download is already running.
        /// </summary>
        private void BeginUpdate()
        {
            if (inUpdateProcess)
            {
                // Returning here does not touch UpdateEvent or the command.
                return;
            }

            try
            {
                // The flag is raised before anything can throw, and the catch block lowers it
                // again, so a failed start does not block later attempts.
                inUpdateProcess = true;
                // CurrentDeployment throws when the application is not running as a network
                // deployment. That exception lands in the catch block and is reported like any
                // other failure.
                var ad = ApplicationDeployment.CurrentDeployment;
                ad.UpdateCompleted += AdUpdateCompleted;
                // Starting at -1 makes the first progress event always differ from the stored
                // value, so it is always logged.
                _updateProgressPercentage = -1;
                ad.UpdateProgressChanged += AdUpdateProgressChanged;
                ad.UpdateAsync();
            }
            catch (Exception ex)
            {
                Logger.Error("Помилка під час оновлення: " + ex.Message, ex);
                SendMessageToUpdateSoftwareProgress(ex.Message);
                inUpdateProcess = false;
                command.ExecutedSuccess = false;
                UpdateEvent.Set();
            }
        }

        /// <summary>
        /// The local log gets a line only when the percentage changes. The service send is always
        /// scheduled, and SendUpdateSoftwareProgress does its own throttling.
        /// </summary>
        private void AdUpdateProgressChanged(object sender, DeploymentProgressChangedEventArgs e)
        {
            if (e.ProgressPercentage != _updateProgressPercentage)
            {
                // Bytes are shown in whole kilobytes using integer division. For example,
                // 1,536,000 completed of 3,072,000 total reads "1500K з 3000K" at 50%.
                var text = $"{GetProgressString(e.State)}: " +
                           $"{e.BytesCompleted / 1024:D}K з " +
                           $"{e.BytesTotal / 1024:D}K завантажено - " +
                           $"{e.ProgressPercentage:D}%";
                Logger.Info(text);
                _updateProgressPercentage = e.ProgressPercentage;
            }

            SendUpdateSoftwareProgressAsync(e.State, e.ProgressPercentage);
        }

        /// <summary>
        /// Completion handler for the asynchronous update. The in-progress flag is cleared first,
        /// so every outcome, whether cancelled, failed or successful, allows a new update to start.
        /// </summary>
        private void AdUpdateCompleted(object sender, AsyncCompletedEventArgs e)
        {
            inUpdateProcess = false;
            // Cancelled is tested before Error, which is the reverse of the order in the check
            // handler.
            if (e.Cancelled)
            {
                SendMessageToUpdateSoftwareProgress("Оновлення скасовано.");
                command.ExecutedSuccess = false;
                UpdateEvent.Set();
                return;
            }

            if (e.Error != null)
            {
                Logger.Error("Помилка під час оновлення: " + e.Error.Message, e.Error);

                SendMessageToUpdateSoftwareProgress(e.Error.Message);
                command.ExecutedSuccess = false;
                UpdateEvent.Set();
                return;
            }

            Logger.Info("Оновлення встановленно успішно. Версія:" + _availableVersion);
            _updateProgresLog.Add("Оновлення встановленно успішно. Версія:" + _availableVersion);
            _updateCompletedSuccessfully = true;
            // All three stages are forced to 100 here. The per-stage throttle deliberately never
            // sends 100 for the files stage, so this is the one report that shows completion.
            _updateProgress.DownloadingDeploymentInformationProgress =
                _updateProgress.DownloadingApplicationFilesProgress =
                    _updateProgress.DownloadingApplicationInformationProgress =
                        100;
            _updateProgress.Message = "Оновлення встановленно успішно. Версія:" + _availableVersion;
            SendUpdateSoftwareProgress(_updateProgress);
            UpdateEvent.Set();
        }

        /// <summary>
        /// Throttles progress reports per stage: a new value is stored and sent only when it is at
        /// least 5 points above the last stored value for that stage. For example, with 10 stored,
        /// 14 is dropped and 15 is sent and becomes the new baseline.
        /// </summary>
        private void SendUpdateSoftwareProgress(DeploymentProgressState state, int progressPercentage,
            string message = null)
        {
            var updated = false;
            switch (state)
            {
                case DeploymentProgressState.DownloadingDeploymentInformation:
                    // The early returns skip the Message assignment below, so a dropped report
                    // leaves the previous message in place.
                    if (progressPercentage < _updateProgress.DownloadingDeploymentInformationProgress + 5)
                        return;
                    updated = true;
                    _updateProgress.DownloadingDeploymentInformationProgress = progressPercentage;
                    break;
                case DeploymentProgressState.DownloadingApplicationInformation:
                    if (progressPercentage < _updateProgress.DownloadingApplicationInformationProgress + 5)
                        return;
                    updated = true;
                    _updateProgress.DownloadingApplicationInformationProgress = progressPercentage;
                    break;
                case DeploymentProgressState.DownloadingApplicationFiles:
                    // A value of 100 for the files stage is suppressed, because AdUpdateCompleted
                    // reports the full 100% state once the install succeeds.
                    if (progressPercentage < _updateProgress.DownloadingApplicationFilesProgress + 5 ||
                        progressPercentage == 100)
                        return;
                    updated = true;
                    _updateProgress.DownloadingApplicationFilesProgress = progressPercentage;
                    break;
            }

            // This runs even for a state no case matches. In that case the message is written into
            // the shared object, but nothing is sent because updated stays false.
            _updateProgress.Message = message;

            if (updated)
            {
                SendUpdateSoftwareProgress(_updateProgress);
            }
        }

        /// <summary>
        /// Moves the throttled send off the deployment event thread, so the network call to the
        /// service does not hold up the progress handler.
        /// </summary>
        private void SendUpdateSoftwareProgressAsync(DeploymentProgressState state, int progressPercentage,
            string message = null)
        {
            Run.OnBackgroundThread(() => SendUpdateSoftwareProgress(state, progressPercentage, message), 2);
        }

        /// <summary>
        /// Sends the shared _updateProgress object through a fresh UpdatesService client, which is
        /// disposed by the using block. Failures are only logged, so progress reporting never
        /// breaks the update itself.
        /// </summary>
        private void SendUpdateSoftwareProgress(SoftwareUpdateProgress progress)
        {
            try
            {
                using (var client = ConnectionManager.UpdatesService)
                {
                    client.SendSoftwareUpdateProgress(_updateProgress);
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }

        /// <summary>
        /// Records a status line in three places: the log, the accumulated message list and the
        /// shared progress object. It then sends it synchronously on the calling thread.
        /// </summary>
        private void SendMessageToUpdateSoftwareProgress(string message)
        {
            Logger.Info(message);
            _updateProgresLog.Add(message);
            _updateProgress.Message = message;
            SendUpdateSoftwareProgress(_updateProgress);
        }

        /// <summary>
        /// Replaces the local statistic types with the server's list. The command is first marked
        /// successful. ErrorMessage is then used as a plain status text, holding the received count
        /// or the reason nothing was stored, and is not only an error.
        /// </summary>
        private void UpdateStatisticsTypes(IUpdatesService client)
        {
            var repository = DependencyManager.Resolve<IDBStatisticManager>();
            if (command != null)
            {
                command.ExecutedSuccess = true;
                command.ErrorMessage = null;
            }

            Logger.Info("Обновление данных типов статистики (statistic type) с сервера...");
            try
            {
                // A null result is treated as "nothing received" and leaves the table untouched.
                // Exceptions from the fetch or the table update mark the command failed with the
                // exception text.
                var statisticsTypes = client.GetStatisticsTypes();
                if (statisticsTypes != null)
                {
                    Logger.InfoFormat("Получено с сервера {0} типов статистик", statisticsTypes.Count);

                    if (command != null)
                    {
                        command.ErrorMessage = $"Получено с сервера {statisticsTypes.Count} типов статистики";
                    }

                    Logger.Info("Обновляем таблицу...");
                    repository.UpdateStatisticsTypes(statisticsTypes);
                    Logger.Info("Таблица была обновлена");
                    // With callEventsAsync set, the event is posted through asyncOperation to the
                    // context it was created on, instead of being raised on this worker thread.
                    if (callEventsAsync)
                    {
                        asyncOperation.Post(statisticsTypesCallback, null);
                    }
                    else
                    {
                        OnStatisticsTypesUpdated();
                    }
                }
                else
                {
                    Logger.Info("Параметры типов статистик не получены с сервера");
                    if (command != null)
                    {
                        command.ErrorMessage = $"Параметры типов статистик не получены с сервера";
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error(e.Message);
                if (command != null)
                {
                    command.ExecutedSuccess = false;
                    command.ErrorMessage = e.Message;
                }
            }

            // Called on every path, including after an exception, so the server always receives
            // the command result.
            SetCommandStatus(client);
        }

        /// <summary>
        /// Downloads survey profiles, the profile-to-question links and the questions, then stores
        /// them in one repository call. The fetches sit outside the try block, so a network failure
        /// propagates to the caller and leaves the command untouched.
        /// </summary>
        private void UpdateSurvey(IUpdatesService client)
        {
            var repository = DependencyManager.Resolve<IDBSurveyManager>();
            Logger.InfoFormat("Обновление списка профилей... Обьем трафика до начала операции: {0}",
                ConnectionManager.CurrentInterfaceTrafficUsage);
            var surveyProfiles = client.GetSurveyProfile();
            Logger.InfoFormat("Обновление списка профилей... Обьем трафика после завершения операции: {0}",
                ConnectionManager.CurrentInterfaceTrafficUsage);

            Logger.InfoFormat("Обновление списка вопросов... Обьем трафика до начала операции: {0}",
                ConnectionManager.CurrentInterfaceTrafficUsage);
            List<SurveyProfileQuestion> profilesQuestions =
                client.GetSurveyProfileQuestions();
            Logger.InfoFormat("Обновление списка вопросов... Обьем трафика после завершения операции: {0}",
                ConnectionManager.CurrentInterfaceTrafficUsage);


            // An empty link list is taken to mean no survey is configured. Both local tables are
            // cleared, and the method returns without reporting command status.
            if (profilesQuestions.IsEmpty())
            {
                Logger.Info(
                    "Полученный список профилей пуст");
                repository.ClearSurveyProfiles();
                repository.ClearSurveyQuestions();
                return;
            }

            Logger.InfoFormat("Обновление списка вопросов... Обьем трафика до начала операции: {0}",
                ConnectionManager.CurrentInterfaceTrafficUsage);
            List<SurveyQuestion> questions = client.GetSurveyQuestions();
            Logger.InfoFormat("Обновление списка вопросов... Обьем трафика после завершения операции: {0}",
                ConnectionManager.CurrentInterfaceTrafficUsage);

            Logger.InfoFormat("Получено {0} вопросов", questions.Count);

            try
            {
                // Profiles, questions and links are passed together so the repository can write
                // them as one set. Only a failure inside this call is caught and written into the
                // command.
                repository.UpdateSurveyProfile(surveyProfiles, questions, profilesQuestions);
                Logger.Info("Сохранение вопросов завершено");
                if (command != null)
                {
                    command.ExecutedSuccess = true;
                    command.ErrorMessage = $"Вопросы успешно сохранены ({questions.Count} шт.)";
                }
            }
            catch (Exception e)
            {
                Logger.Error($"{e.Message}");
                if (command != null)
                {
                    command.ExecutedSuccess = false;
                    command.ErrorMessage = e.Message;
                }
            }

            SetCommandStatus(client);
        }

        public InitializePriority InitPriority
        {
            // EndUsePriority, чтобы быть последним в очереди на инициализацию
            get { return InitializePriority.EndUsePriority; }
        }

        /// <summary>
        /// Downloads the user list and replaces the local users with it. After that it syncs
        /// service cards and raises the users-updated event. Both steps run only when at least one
        /// user arrived.
        /// </summary>
        private void UpdateUsers(IUpdatesService client)
        {
            var repository = DependencyManager.Resolve<IDBUserManager>();
            Logger.InfoFormat("Получение списка пользователей с сервера... Обьем трафика до начала операции: {0}",
                ConnectionManager.CurrentInterfaceTrafficUsage);
            // The fetch is materialised with ToList so that Any and Count below do not enumerate
            // the server result more than once. It is outside the try block, so fetch failures
            // propagate to the caller.
            var users = client.GetUsersZip().ToList();
            Logger.InfoFormat(
                "Получение списка пользователей с сервера завершено. Обьем трафика после завершения операции: {0}",
                ConnectionManager.CurrentInterfaceTrafficUsage);
            if (command != null)
            {
                command.ExecutedSuccess = true;
                command.ErrorMessage = null;
            }

            // An empty list leaves the stored users unchanged. The command stays successful, and
            // its message says no list was received.
            if (users.Any())
            {
                Logger.InfoFormat("Получено с сервера {0} пользователей", users.Count);

                if (command != null)
                {
                    command.ErrorMessage = $"Получено с сервера {users.Count} пользователей";
                }

                try
                {
                    repository.UpdateUsers(users);
                    // Runs after the users are stored, so the card sync works from the new user
                    // data. Its own failures are only logged as warnings inside SyncServiceCards
                    // and do not fail the command.
                    SyncServiceCards();
                    if (callEventsAsync)
                    {
                        asyncOperation.Post(usersUpdatedCallback, null);
                    }
                    else
                    {
                        OnUsersUpdated();
                    }
                }
                catch (Exception e)
                {
                    Logger.Error(e.Message);
                    if (command != null)
                    {
                        command.ExecutedSuccess = false;
                        command.ErrorMessage = e.Message;
                    }
                }
            }
            else
            {
                Logger.Info("Список пользователей не получен с сервера");
                if (command != null)
                {
                    command.ErrorMessage = "Список пользователей не получен с сервера";
                }
            }

            SetCommandStatus(client);
        }

        private void SyncServiceCards()
        {
            try
            {
                var syncService = DependencyManager.Resolve<ServiceCardSyncService>();
                syncService.SyncApprovedCards();
            }
            catch (Exception ex)
            {
                Logger.Warn($"Не вдалося оновити список карток входу: {ex.Message}");
            }
        }

        /// <summary>
        /// Refreshes the virtual token bin list stored as a kiosk property. The MD5 hash of the
        /// current local list is sent so the server can answer with an empty list when nothing has
        /// changed.
        /// </summary>
        private void UpdateVirtualTokensBinsList(IUpdatesService client)
        {
            var repository = DependencyManager.Resolve<IDBKioskData>();

            try
            {
                Logger.InfoFormat("Отримання спику бінів віртуальних токенів... Об'єм трафіку до почтку операції: {0}",
                    ConnectionManager.CurrentInterfaceTrafficUsage);

                var curBinsList = repository.GetKioskProperty(KioskPropertyKeys.KioskVirtualTokensLocalBinList);
                // With no stored list, null is sent instead of a hash, which asks for the full
                // list.
                var curBinsListMD5 = string.IsNullOrEmpty(curBinsList)
                    ? null
                    : DependencyManager.Resolve<ICryptoSystem>().GetMD5Hash(curBinsList);
                var response = client.GetVirtualTokensBinsListResponseZip(curBinsListMD5);

                string message = null;
                // A response code of -1 skips storing and rescheduling, leaving message null. That
                // null is then logged and written into the command. A null response also passes
                // this test and ends in the up-to-date branch, because its list reads as empty.
                if (response?.ResponseCode != -1)
                {
                    if (!string.IsNullOrEmpty(response?.VirtualTokensBinsList))
                    {
                        Logger.InfoFormat("Список бінів віртуальних токенів отримано з сервера");
                        repository.UpdateKioskProperty(KioskPropertyKeys.KioskVirtualTokensLocalBinList.ToString(),
                            response.VirtualTokensBinsList, true);
                        Logger.InfoFormat("Список бінів віртуальних токенів оновлено");
                        if (callEventsAsync)
                        {
                            asyncOperation.Post(kioskPropertiesUpdatedCallback, null);
                        }
                        else
                        {
                            OnKioskPropertiesUpdated();
                        }

                        message = "Список бінів віртуальних токенів успішно оновлено.";
                    }
                    else
                    {
                        message = "Список бінів віртуальних токенів в актуальному стані.";
                        // Only the property's timestamp is refreshed.
                        // NextUpdateVirtualTokensBinsList reads that timestamp, so the next-due
                        // time moves forward even though no data changed.
                        repository.UpdateKioskPropertyTimeStamp(KioskPropertyKeys.KioskVirtualTokensLocalBinList);
                    }

                    // Clearing the cached next-due time makes the next read recompute it from the
                    // refreshed timestamp.
                    VirtualTokensBinsListUpdated();
                }


                Logger.Info(message);

                if (command != null)
                {
                    command.ErrorMessage = message;
                }

                SetCommandStatus(client);
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
                // The status is reported only when a command exists. Elsewhere in this method
                // SetCommandStatus runs whether or not there is a command.
                if (command != null)
                {
                    command.ExecutedSuccess = false;
                    command.ErrorMessage = ex.Message;
                    SetCommandStatus(client);
                }
            }
        }

        /// <summary>
        /// Reads the bin-list refresh frequency in days from the kiosk properties once, then caches
        /// it in the nullable backing field for the life of this object. A missing or unreadable
        /// value becomes 0, which turns scheduled refreshes off.
        /// </summary>
        private int UpdateFrequency => _updateFrequency ?? (_updateFrequency =
                                           (DbKioskPropertiesProvider
                                                .GetKioskProperty(KioskPropertyKeys
                                                    .KioskVirtualTokensBinListUpdateFrequency))
                                           .GetValueOrDefault<int>(0)).GetValueOrDefault();

        /// <summary>
        /// Computes when the bin list next falls due and caches the result until
        /// VirtualTokensBinsListUpdated clears it. The result is the last property update plus the
        /// frequency. With no recorded update, it counts from two days ago, so a frequency of 1 or
        /// 2 days is already due.
        /// </summary>
        private DateTime? NextUpdateVirtualTokensBinsList
        {
            get
            {
                if (UpdateFrequency == 0)
                    return null;
                if (_nextUpdateVirtualTokensBinsList != null)
                    return _nextUpdateVirtualTokensBinsList;
                DbKioskPropertiesProvider
                    .GetKioskProperty(KioskPropertyKeys.KioskVirtualTokensLocalBinList,
                        out DateTime? lastUpdate);
                // For example, with frequency 3 and a last update four days ago, the next-due time
                // is one day in the past, so NeedUpdateVirtualTokensBinsList returns true.
                _nextUpdateVirtualTokensBinsList =
                    (lastUpdate ?? DateTime.Now.AddDays(-2)).AddDays(UpdateFrequency);
                return _nextUpdateVirtualTokensBinsList;
            }
        }

        /// <summary>
        /// True only when refreshes are turned on and the computed due time has been reached.
        /// </summary>
        public bool NeedUpdateVirtualTokensBinsList
            => (UpdateFrequency != 0 &&
                NextUpdateVirtualTokensBinsList != null &&
                NextUpdateVirtualTokensBinsList.Value <= DateTime.Now);

        private void VirtualTokensBinsListUpdated()
        {
            _nextUpdateVirtualTokensBinsList = null;
        }

        /// <summary>
        /// Reinstalls the watchdog from an install URL chosen from the command's arguments. It
        /// waits for the installer and resolves duplicate installs, then starts the watchdog and
        /// records the outcome on the current command.
        /// </summary>
        private void UpdateWatchdogCommand(IUpdatesService client, KioskCommand kioskCommand)
        {
            try
            {
                Logger.Info($"Виконання команди на оновлення ватчдога утилітою...");
                // Missing RawArgs are deserialized from an empty string. Json.NET returns null for
                // that, which is why the argument reads below use null-conditional access.
                var updateWatchdogCommandArgs =
                    JsonConvert.DeserializeObject<UpdateWatchdogCommandArgs>(kioskCommand?.RawArgs ?? string.Empty);
                var installUrl =
                    AutoReinstallerLibrary.Helpers.GetWatchdogInstallUrl(
                        updateWatchdogCommandArgs?.WinXpInstallUrl,
                        updateWatchdogCommandArgs?.WinInstallUrl);
                var exeWatchdogOldName = "Watchdog";
                var exeWatchdogNewName = "WatchDog";
                // The wait time from the arguments is used when present, otherwise the WaitingTime
                // default.
                if (AutoReinstallerLibrary.AutoReinstaller.Install(installUrl, updateWatchdogCommandArgs?.WaitTime ?? WaitingTime))
                {
                    WindowManager.WaitForInstaller(WaitingTime, exeWatchdogNewName, true);
                    if (AutoReinstallerLibrary.Helpers.CheckInstalledMultipleWatchdogs())
                    {
                        Logger.Info(
                            $"Multiple instances installed, delete old ones and rename new ones");
                        // The uninstall of the second name is tried only when the first call
                        // returns false. Afterwards the shortcut is renamed in either case.
                        if (UninstallerHelper.Unistall(exeWatchdogOldName,
                            (txt) => Logger.Info(txt + Environment.NewLine)))
                        {
                            Logger.Info($"App {exeWatchdogOldName}, not found");
                        }
                        else if (UninstallerHelper.Unistall(exeWatchdogNewName,
                            (txt) => Logger.Info(txt + Environment.NewLine)))
                        {
                            Logger.Info($"App WatchDog, not found");
                        }
                        AutoReinstallerLibrary.AutoReinstaller.RenameShortcutWatchdog();
                    }

                    Logger.Info($"Run new Watсhdog: {AutoReinstallerLibrary.Helpers.RunWatchdog()}");
                    command.ExecutedSuccess = true;
                }
                else
                {
                    // When the installer does not start, the command gets this message but
                    // ExecutedSuccess is not assigned here.
                    var message = "Installation failed to start.";
                    Logger.Info($"{message}");
                    command.ErrorMessage = message;
                }

                command.ExecutedTime = DateTime.Now;
                SetCommandStatus(client);
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
                if (command != null)
                {
                    command.ExecutedSuccess = false;
                    command.ErrorMessage = $"Не вдалося оновити Watchdog  {ex.Message}";
                    SetCommandStatus(client);
                }
            }
        }

        /// <summary>
        /// Returned around a cancellable command. Disposing it clears the owner's current
        /// cancellation source and token under _cancelCommandLock, then disposes the source.
        /// </summary>
        private sealed class CommandCancellationScope : IDisposable
        {
            private readonly RemoteController _owner;
            private readonly CancellationTokenSource _cts;

            public CommandCancellationScope(RemoteController owner, CancellationTokenSource cts)
            {
                _owner = owner;
                _cts = cts;
            }

            public void Dispose()
            {
                // The references are cleared under the lock before the source is disposed. Code
                // that reads _commandCts under the same lock therefore sees null rather than a
                // disposed source.
                lock (_owner._cancelCommandLock)
                {
                    _owner._commandCts = null;
                    _owner._commandToken = CancellationToken.None;
                }

                _cts.Dispose();
            }
        }
    }
}
