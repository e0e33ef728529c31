using System;
using System.Collections.Generic;
using System.Linq;
using ICSharpCode.SharpZipLib.GZip;
using Interfaces;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Archiver;
using Garvifen.BusinessObjects.Kiosk;
using Garvifen.BusinessObjects.PlayList;
using Garvifen.BusinessObjects.Service;
using Garvifen.TerminalServer.UpdatesService;
using System.ServiceModel;

using Interfaces.DB;
using Utilities;
using Utilities.ExtensionHelpers;
using Interfaces.DB.Enums;
using Interfaces.Modules;
using System.ServiceModel.Dispatcher;

namespace RemoteController
{
    /// <summary>
    /// Контроллер обмена данных с удаленными серверами, временной синхронизации ПО, очистки локальной памяти
    /// </summary>
    internal partial class RemoteController : IRemoteController, IInitializable
    {
        #region KioskCommandEvents ExecuteCommand

        /// <summary>
        /// Обновляет параметр EnableRoute
        /// </summary>
        private void UpdateEnableRoute(IUpdatesService client, KioskCommand kioskCommand)
        {
            try
            {
                Logger.InfoFormat("Выполнение команды на обновление параметра EnableRoute");
                DefaultPageWaiter.Wait();
                var args = new KioskArguments(kioskCommand.RawArgs);
                var userId = args["user_id"].ToInt();
                // Convert.ToBoolean accepts "True" or "False" in any case and gives false for
                // null. Any other text throws FormatException, which the catch below reports as a
                // failure.
                bool enableRoute = Convert.ToBoolean(args["enable_route"]);
                // The value is kept both in the kiosk config table, tagged with the user id, and
                // in the saved settings, before the restart below.
                SettingDbConfig.AddToKioskConfigSettings(KioskConfigParameters.EnableRouteUpdating,
                    enableRoute.ToString(),
                    userId);
                Settings.NetworkSettings.EnableRouteUpdating = enableRoute;
                SettingsManager.Save();
                if (command != null)
                {
                    command.ExecutedSuccess = true;
                    SetCommandStatus(client);
                }
                Logger.InfoFormat("Обновление параметра EnableRoute на {0} пользователем {1}", enableRoute, userId);
                Logger.InfoFormat("Перезагрузка ПО");
                // Runs only after the status has been reported, because the software restarts
                // here.
                DispatcherController.ShutdownDispatcher(ExitReason.UpdatedFromNet, true);
            }
            catch (Exception exc)
            {
                Logger.Error(exc.Message);
                if (command != null)
                {
                    command.ExecutedSuccess = false;
                    command.ErrorMessage = exc.Message;
                    SetCommandStatus(client);
                }
            }
        }

        #region KioskProperties Update

        /// <summary>
        /// Свойства киоска, которые следует игнорировать
        /// </summary>
        protected HashSet<string> KioskComparisonIgnoreList
        {
            get
            {
                // A missing ignore-list property leaves the field null. The lookup is then retried
                // on every get, and the fixed list alone is returned.
                if (_kioskComparisonIgnoreList == null)
                {
                    IDBKioskData kioskData = DependencyManager.Resolve<IDBKioskData>();
                    _kioskComparisonIgnoreList = kioskData?.GetKioskProperty(KioskPropertyKeys.KioskAttributtesToIgnore)?.GetHashSet();
                    if (_kioskComparisonIgnoreList != null)
                    {
                        // The fixed entries are merged into the cached set, so they are always
                        // ignored even when the stored property omits them.
                        _kioskComparisonIgnoreList.UnionWith(_immutableKioskComparisonIgnoreList);
                    }
                }
                return _kioskComparisonIgnoreList ?? _immutableKioskComparisonIgnoreList;
            }
        }

        /// <summary>
        /// Обновляет свойства терминала
        /// </summary>
        private void UpdateKioskProperties(IUpdatesService client)
        {
            IDBKioskData kioskData = DependencyManager.Resolve<IDBKioskData>();

            try
            {
                Logger.InfoFormat("Получение свойств терминала с сервера... Обьем трафика до начала операции: {0}",
                    ConnectionManager.CurrentInterfaceTrafficUsage);

                // A null answer is only logged, and no status is sent for it.
                Dictionary<string, string> clientKioskProperties = client.GetKioskInfoListZip();

                if (clientKioskProperties != null)
                {
                    Logger.InfoFormat("Свойства терминала получены с сервера");

                    var terminalKioskProperties = kioskData.GetAllKioskProperties();

                    // Equal values, except for ignored keys, only report the result. Nothing is
                    // saved and there is no restart.
                    if (clientKioskProperties.AreEqualByValues(terminalKioskProperties, KioskComparisonIgnoreList))
                    {
                        command.ErrorMessage = "На терміналі актуальні властивості і не потребують оновлень.";
                        SetCommandStatus(client);
                    }
                    else
                    {
                        Logger.Info("Є зміни у KioskProperties, оновлюємо їх...");

                        kioskData.UpdateKioskProperties(clientKioskProperties);

                        Logger.InfoFormat("Оновлюємо методи оплати на терміналі...");
                        // Payment methods are refreshed only when the properties actually changed.
                        UpdatePaymentMethodsInternal(client);

                        // With callEventsAsync the event is posted to the AsyncOperation's
                        // synchronization context; otherwise it is raised on this thread before
                        // continuing.
                        if (callEventsAsync)
                            asyncOperation.Post(kioskPropertiesUpdatedCallback, null);
                        else
                            OnKioskPropertiesUpdated();

                        DefaultPageWaiter.Wait();
                        // The result is sent before ShutdownDispatcher restarts the software.
                        SetCommandStatus(client);
                        
                        // Only the exact value "1" selects UpdatedFromNet. Any other value, or a
                        // missing property, selects UpdatedFromNetNoLostSessionNoReloader.
                        if (kioskData.GetKioskProperty(KioskPropertyKeys.RessetIsNotRequired) == "1")
                            DispatcherController.ShutdownDispatcher(ExitReason.UpdatedFromNet, true);
                        else
                            DispatcherController.ShutdownDispatcher(ExitReason.UpdatedFromNetNoLostSessionNoReloader, true);
                    }
                }
                else
                {
                    Logger.Info("Свойства терминала не получены с сервера");
                }
            }
            catch (Exception exc)
            {
                Logger.Error(exc.Message);
                if (command != null)
                {
                    command.ExecutedSuccess = false;
                    command.ErrorMessage = exc.Message;
                    SetCommandStatus(client);
                }
            }
        }

        #endregion

        #region Langs Update

        /// <summary>
        /// Получить из бинарного представления объект
        /// </summary>
        /// <param name="zippedLanguages">Бинарное представление языков</param>
        /// <returns>Языки в виде объекта</returns>
        private ServicePageLangParam[] UnzipLanguages(byte[] zippedLanguages)
        {
            return ArchiverSerializer.ExtractObject<ServicePageLangParam[]>(zippedLanguages);
        }

        /// <summary>
        /// Обновляет языки
        /// </summary>
        private void UpdateLanguages(IUpdatesService client)
        {
            Logger.Info("Получение языков по умолчанию с сервера.");

            IDBLanguageManager langManager = DependencyManager.Resolve<IDBLanguageManager>();

            try
            {
                int langID = 0;
                ServicePageLangParam[] serverLanguages;
                List<ServicePageLangParam> receivedLanguages = new List<ServicePageLangParam>();

                // Batches are paged by LangDictID. Each request passes the largest LangDictID of
                // the previous batch (0 on the first), and the loop ends only when a batch comes
                // back empty. For example, a batch holding IDs 3, 7 and 12 makes the next call
                // GetLanguagesBatchZip(12).
                while (!(serverLanguages = UnzipLanguages(client.GetLanguagesBatchZip(langID))).IsEmpty())
                {
                    langID = serverLanguages.Max(o => o.LangDictID);

                    Logger.InfoFormat("Получено {0} языков, мин ID {1}, макс. ID {2}",
                        serverLanguages.Length, serverLanguages.Min(o => o.LangDictID), langID);

                    receivedLanguages.AddRange(serverLanguages);
                }

                Logger.InfoFormat("С сервера получено {0} языков по умолчанию", receivedLanguages.Count);

                if (command != null)
                {
                    command.ErrorMessage = String.Format("С сервера получено {0} языков по умолчанию", 
                        receivedLanguages.Count);
                }

                // The table is written only after every batch has arrived, so an exception while
                // fetching leaves the stored languages unchanged.
                langManager.UpdateLanguages(receivedLanguages);

                if (callEventsAsync)
                    asyncOperation.Post(languagesUpdatedCallback, null);
                else
                    OnLanguagesUpdated();
            }
            catch (Exception exc)
            {
                Logger.Error(exc.Message);
                if (command != null)
                {
                    command.ExecutedSuccess = false;
                    command.ErrorMessage = exc.Message;
                }
            }
            Logger.InfoFormat("Обновление таблицы языков завершено");
            // This runs after the catch, so the result is reported on both success and failure.
            SetCommandStatus(client);
        }

        #endregion

        #region PlayList Update

        /// <summary>
        /// Обновить PlayList
        /// </summary>
        private void UpdatePlayList(IUpdatesService client)
        {
            IDBAdvertisementManager advManager = DependencyManager.Resolve<IDBAdvertisementManager>();
            Logger.InfoFormat("Обновление списка файлов воспроизведения с сервера... Обьем трафика до начала операции: {0}",
                ConnectionManager.CurrentInterfaceTrafficUsage);
            List<PlayListItem> playList = client.GetPlayList();

            // A null playlist stores nothing, but a status is still sent with only the message
            // set.
            if (playList != null)
            {
                Logger.InfoFormat("Количество полученных файлов воспроизведения: {0}", playList.Count);
                if (command != null)
                {
                command.ErrorMessage = String.Format("Количество полученных файлов воспроизведения: {0}",
                    playList.Count);
                }
                try
                {
                    // A failure here is reported through the command, while the stored playlist is
                    // left to whatever UpdatePlayList did before throwing.
                    advManager.UpdatePlayList(playList);

                    if (callEventsAsync)
                        asyncOperation.Post(playListUpdatedCallback, null);
                    else
                        OnPlayListUpdated();
                }
                catch (Exception exc)
                {
                    Logger.Error(exc.Message);
                    if (command != null)
                    {
                        command.ExecutedSuccess = false;
                        command.ErrorMessage = exc.Message;
                    }
                }
            }
            else
            {
                Logger.Info("Полученный с сервера список воспроизведения пуст");
                if (command != null)
                {
                    command.ErrorMessage = String.Format("Полученный с сервера список воспроизведения пуст");
                }
            }
            SetCommandStatus(client);
        }

        #endregion

        #endregion

        #region QuickOperations

        /// <summary>
        /// Менеджер локальной БД (кнопки из промо-меню)
        /// </summary>
        protected IDBButtonsManager ButtonsManager =>
            _buttonsManager ?? (_buttonsManager = DependencyManager.Resolve<IDBButtonsManager>());

        #endregion
    }
}
