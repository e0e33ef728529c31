/*
 * Runs the server commands that refresh kiosk data: the service catalogue and its media, the skin,
 * terminal activity and evaluation settings, UI resource overrides, the virtual port security
 * flag, ad banners and a remote query. Each handler gets the updates client, does its work,
 * records the outcome on the shared `command` object (or, for banners, on the passed command)
 * through ExecutedSuccess and ErrorMessage, and then reports it with SetCommandStatus(client).
 * Several handlers rethrow OperationCanceledException so that cancellation stops the command
 * instead of being reported as an ordinary failure. Skin and UI resource changes are raised as
 * events, either posted through asyncOperation when callEventsAsync is set or raised directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Utilities.ExtensionHelpers;
using Interfaces;
using Interfaces.DB;
using log4net;
using Interfaces.DB.Enums;
using Interfaces.Event;
using Interfaces.Modules;
using Interfaces.Repository;
using Garvifen.BusinessObjects.Kiosk;
using Utilities;
using Garvifen.BusinessObjects.Archiver;
using Garvifen.BusinessObjects.Media;
using Garvifen.BusinessObjects.Service;
using Garvifen.TerminalServer.UpdatesService;
using RemoteController.ExecuteQuery;
using Interfaces.Network.Loader;
using Garvifen.BusinessObjects.Ad;
using Newtonsoft.Json;
using GenericSkin.Interfaces;
using Garvifen.BusinessObjects.Exceptions;
using RemoteController.Model;
using Utilities.Evaluation;
using Garvifen.BusinessObjects.UiResources;

namespace RemoteController
{
    internal partial class RemoteController : IRemoteController, IInitializable
    {
        #region Update Methods

        /// <summary>
        /// Takes service ids from the "services_to_update" argument, asks the server for their
        /// hashes, downloads the services whose local hash is missing or different, then runs
        /// repeated passes that download media for services the database reports as not valid. At
        /// the end it writes a summary into command.ErrorMessage. When no usable ids are given,
        /// nothing is downloaded, but the status is still sent and PostServicesUpdated(true) is
        /// still called.
        /// </summary>
        void UpdateService(IUpdatesService client, KioskCommand kioskCommand)
        {
            try
            {
                IDBServiceManager dbServiceManager = DependencyManager.Resolve<IDBServiceManager>();
                IDBMultimediaManager dbMultimediaManager = DependencyManager.Resolve<IDBMultimediaManager>();

                Logger.InfoFormat("Оновлення сервісів... Об'єм трафіку до початку операції: {0}", ConnectionManager.CurrentInterfaceTrafficUsage);

                // Stays empty when RawArgs is empty or the argument is absent, and in that case
                // the whole update block below is skipped.
                List<int> servicesToUpdate = new List<int>();
                if (!string.IsNullOrEmpty(kioskCommand.RawArgs))
                {
                    var servicesArg = new KioskArguments(kioskCommand.RawArgs)["services_to_update"];

                    // Each list item is parsed as an int, and items that do not parse or that
                    // parse to 0 are dropped. For example, the items "12", "abc", "0" and "7" give
                    // [12, 7]. If the argument or its list is null, the ?? keeps the empty list.
                    servicesToUpdate = servicesArg?.GetList()
                        ?.Select(x => int.TryParse(x, out int res) ? res : 0)
                        ?.Where(x => x != 0)
                        ?.ToList() ?? servicesToUpdate;
                }

                if (servicesToUpdate.Any())
                {
                    Logger.Info("Сервіси які необхідно оновити: " + servicesToUpdate.AggregatedStringWithSeparator(",") + ".");

                    // The server returns a zipped, serialized list of id and hash pairs for the
                    // requested ids, and ArchiverSerializer unpacks it.
                    byte[] rawServices = client.GetServicesInfoHashZip(new GetServicesInfoHashArgs() { ServiceIds = servicesToUpdate });
                    ArchiverSerializer<List<ServiceInfoHash>> archiverSerializer = new ArchiverSerializer<List<ServiceInfoHash>>();
                    List<ServiceInfoHash> services = archiverSerializer.ExtractObject(rawServices);

                    Logger.Info($"З сервера отримано хеші {services.Count} сервісів.");

                    // Maps each service id to its locally stored hash. It is written again after
                    // every successful save, so retry passes skip services that are already
                    // stored.
                    Dictionary<int, string> existing = dbServiceManager.ExistingServices;

                    // Starting at 200 means the first service that passes validation raises the
                    // counter to 201 and posts PostServicesUpdated(false) at once. After the reset
                    // to 0, a post happens on every 201st validated service.
                    int postSkipCount = 200;
                    if (existing.Any())
                    {
                        // Because && binds tighter than ||, a service is kept when it is stored
                        // locally with a different hash, or when the looked-up hash is null or
                        // empty, which also covers ids missing from `existing`. Example: with
                        // existing {5:"a"}, server entries 5:"a" are dropped, while 5:"b" and
                        // 9:"c" are kept. When `existing` is empty, no filtering happens.
                        services = services.Where(x => existing.TryGetValue(x.ServiceId, out var hash) && hash != x.ServiceHash || string.IsNullOrEmpty(hash))
                            .ToList();
                    }

                    if (services.Count != 0)
                    {
                        int serviceUpdated = 0;
                        int fail = 0;
                        int notLoaded = 0;
                        string serviceWithNoPhotoIds = string.Empty;
                        string errorImageIds = string.Empty;

                        int attemptCount = 0;

                        TriggerServicesPage();

                        // Up to three passes over the same list. Another pass runs only if the
                        // previous pass counted a failure, and `fail` is reset at the start of
                        // each pass.
                        do
                        {
                            fail = 0;

                            // attemptCount is post-incremented while logging, so it reads 0 in the
                            // message of the first pass and caps the loop at three passes.
                            Logger.InfoFormat("Виявлено {0} потребуючих оновлення. Спроба оновлення ({1})", services.Count, attemptCount++);

                            foreach (ServiceInfoHash service in services)
                            {
                                try
                                {
                                    Logger.InfoFormat("Отримання сервісу №{0} і його комісій... Об'єм трафіку до початку операції: {1}", service.ServiceId, ConnectionManager.CurrentInterfaceTrafficUsage);

                                    string serviceHash;
                                    existing.TryGetValue(service.ServiceId, out serviceHash);

                                    // Rechecks against `existing`, which is updated after each
                                    // save, so services stored in an earlier pass are not
                                    // downloaded again on a retry.
                                    if (string.IsNullOrEmpty(serviceHash) || service.ServiceHash != serviceHash)
                                    {
                                        byte[] rawService = client.GetServicesInfoItemZip(service.ServiceId);
                                        // A null payload, or one that decodes to no service, is
                                        // skipped without counting as a failure, so it never
                                        // causes another pass.
                                        if (rawService == null)
                                            continue;

                                        ServiceInfo info = ArchiverSerializer.ExtractObject<ServiceInfo>(rawService);
                                        if (info == null || info.Service == null)
                                        {
                                            Logger.Info($"Не вдалося завантажити сервіс №{service.ServiceId}");
                                            continue;
                                        }

                                        Logger.Info($"Видаляємо сервіс: {service.ServiceId}.");

                                        // The old rows are removed before the new data is written
                                        // together with the server hash, so the stored hash
                                        // matches the data that was just saved.
                                        dbServiceManager.DeleteServiceInfoById(service.ServiceId);
                                        dbServiceManager.UpdateServiceData(info, service.ServiceHash);

                                        // Only services that pass ValidateIntegrity count toward
                                        // the periodic PostServicesUpdated(false) posts.
                                        if (ValidateIntegrity(info.Service.ServiceID, dbServiceManager, dbMultimediaManager))
                                        {
                                            postSkipCount++;
                                            if (postSkipCount > 200)
                                            {
                                                PostServicesUpdated(false);
                                                postSkipCount = 0;
                                            }
                                        }

                                        Logger.InfoFormat("Отримання сервісу №{0}  і його комісій з серверу завершено. Об'єм трафіку після завершення операції: {1}",
                                                          service.ServiceId,
                                                          ConnectionManager.CurrentInterfaceTrafficUsage);
                                        serviceUpdated++;
                                        // Recording the new hash is what lets the check above skip
                                        // this service on later passes.
                                        existing[service.ServiceId] = service.ServiceHash;
                                    }
                                }
                                catch (CommunicationObjectFaultedException exc)
                                {
                                    // Communication faults and timeouts count as failures and
                                    // cause another pass while fewer than three passes have run.
                                    fail++;
                                    Logger.Error("CommunicationObjectFaultedException: " + exc.Message);
                                    Logger.Error(exc);
                                }
                                catch (TimeoutException exc)
                                {
                                    fail++;
                                    Logger.Error("TimeoutException: " + exc.Message);
                                    Logger.Error(exc);
                                }
                                catch (OperationCanceledException)
                                {
                                    // Cancellation leaves both loops, and the outer handler
                                    // rethrows it, so no status is sent for a cancelled command.
                                    throw;
                                }
                                catch (Exception exc)
                                {
                                    fail++;
                                    Logger.Error(exc);
                                }
                            }
                        } while (fail > 0 && attemptCount < 3);

                        // Resets the counter so that the media phase also posts on its first
                        // completed download.
                        postSkipCount = 200;                    

                        // Ids the database reports as not valid. The passes below download their
                        // multimedia, and a service leaves this list once it is marked valid.
                        List<int> servicesWithoutPhoto = dbServiceManager.NotValidServicesList;
                        if (servicesWithoutPhoto.Any())
                        {
                            attemptCount = 0;

                            TriggerServicesPage();

                            // Up to three passes. After each pass the list is read again from the
                            // database, so services marked valid in that pass drop out, and the
                            // loop ends early once the list is empty.
                            do
                            {
                                // Cleared at the start of each pass, so the final report lists
                                // only the ids that failed in the last pass.
                                serviceWithNoPhotoIds = string.Empty;

                                // Post-increment: attemptCount equals 1 while the first pass runs,
                                // 2 during the second and 3 during the third.
                                Logger.InfoFormat("Виявлено {0} сервісів потребуючих. Спроба оновлення ({1})", servicesWithoutPhoto.Count, attemptCount++);

                                foreach (int serviceId in servicesWithoutPhoto)
                                {
                                    Logger.InfoFormat("Завантаження файлів для сервісу {0} з FTP... Об'єм трафіку до початку операції: {1}", serviceId, ConnectionManager.CurrentInterfaceTrafficUsage);

                                    var filesToDownload = dbMultimediaManager.MultimediasForService(serviceId);
                                    
                                    try
                                    {
                                        // The value BeginDownload returns is added up across every
                                        // service and every pass, and the total appears in the
                                        // final summary.
                                        notLoaded += MultimediaDownloadManager.BeginDownload(filesToDownload, CommandCancellationToken);
                                        postSkipCount++;
                                        if (postSkipCount > 200)
                                        {
                                            PostServicesUpdated(false);
                                            postSkipCount = 0;
                                        }
                                    }
                                    catch (CommunicationObjectFaultedException exc)
                                    {
                                        // Failed ids are appended with commas, so failures for 12
                                        // and then 7 give "12,7".
                                        serviceWithNoPhotoIds = serviceWithNoPhotoIds + (serviceWithNoPhotoIds.Length > 0 ? "," : string.Empty) + serviceId.ToString();
                                        Logger.InfoFormat($"Сервіс {serviceId} є невалідним, integrity_data = 0");
                                        Logger.Error("Не вдалося завантажити файл. CommunicationObjectFaultedException: " + exc.Message);
                                    }
                                    catch (TimeoutException exc)
                                    {
                                        serviceWithNoPhotoIds = serviceWithNoPhotoIds + (serviceWithNoPhotoIds.Length > 0 ? "," : string.Empty) + serviceId.ToString();
                                        Logger.InfoFormat($"Не вдалося завантажити файл. Сервіс {serviceId} є невалідний, integrity_data = 0");
                                        Logger.Error("TimeoutException: " + exc.Message);
                                    }
                                    catch (OperationCanceledException)
                                    {
                                        throw;
                                    }
                                    catch (Exception exc)
                                    {
                                        serviceWithNoPhotoIds = serviceWithNoPhotoIds + (serviceWithNoPhotoIds.Length > 0 ? "," : string.Empty) + serviceId.ToString();

                                        Logger.Error(exc.Message, exc);
                                        Logger.InfoFormat($"Не вдалося завантажити файл. Сервіс {serviceId} є невалідний, integrity_data = 0");

                                        //на 3й попытке скачивания фоток будем писать в эвентлог 1601
                                        if (attemptCount == 2)
                                        {
                                            if (exc is MultimediaNotFoundException)
                                                EventManager.AddToEventLog(EventSource.AdService, EventCode.ServiceNotDownloaded, $"ServId:{serviceId};");
                                        }
                                    }
                                    finally
                                    {
                                        //на 3й попытке скачивания фоток будем писать в эвентлог 1600
                                        IEnumerable<IMultimedia> resultableMultimedia = filesToDownload?.Where(x => x.DownloadResultId != default(int));

                                        // Because this runs in the finally block, it logs on both
                                        // the success and the failure path, adding one event per
                                        // multimedia item whose DownloadResultId is not the
                                        // default, but only while attemptCount is 2.
                                        if (attemptCount == 2 && resultableMultimedia != null && resultableMultimedia.Any())
                                        {
                                            foreach (var multimedia in resultableMultimedia)
                                            {
                                                EventManager.AddToEventLog(EventSource.AdService, EventCode.MultimediaDownloadError, $"ServId:{serviceId};{multimedia.MultimediaId}={multimedia.DownloadResultId};{multimedia.ErrorMessage};");
                                            }
                                        }
                                    }

                                    // Runs after the try even when an exception was caught. If no
                                    // file reports HasError, the service is marked as having
                                    // integrity and drops out of the list when it is read again.
                                    if (!filesToDownload.Any(x => x.HasError))
                                    {
                                        Logger.InfoFormat($"Сервіс {serviceId} є невалідний, integrity_data = 1");
                                        dbServiceManager.UpdateServiceIntegrity(serviceId, true);
                                    }

                                    Logger.InfoFormat("Завантаження файлів для сервісу {0} з FTP зевершено. Об'єм трафіку після завершення операції: {1}",
                                                        serviceId,
                                                        ConnectionManager.CurrentInterfaceTrafficUsage);
                                }

                                // Reading the list again here is what lets the loop condition see
                                // services fixed in this pass.
                                servicesWithoutPhoto = dbServiceManager.NotValidServicesList;
                            } while (servicesWithoutPhoto.Any() && attemptCount < 3);

                        }

                        // Runs only when at least one service needed updating, after both the
                        // service phase and the media phase.
                        dbServiceManager.ClearUnusedData();

                        Logger.Info(string.Format("Успешно обновленно {0} сервисов", serviceUpdated));

                        if (command != null)
                        {
                            // Success needs no services left without integrity, no failures in the
                            // last service pass and no failed ids in the last media pass.
                            command.ExecutedSuccess = servicesWithoutPhoto.Count == 0 && fail == 0 && string.IsNullOrEmpty(serviceWithNoPhotoIds) && string.IsNullOrEmpty(errorImageIds);

                            // The message is rebuilt from empty, and each line is added only when
                            // its count is non-zero. services.Count here is the count after
                            // filtering, not the number of ids requested.
                            command.ErrorMessage = string.Empty;
                            command.ErrorMessage += services.Count > 0 ? string.Format("Всього сервісів: {0}\r\n", services.Count) : string.Empty;
                            command.ErrorMessage += serviceUpdated > 0 ? string.Format("\t✅ Оновлено: {0}\r\n", serviceUpdated) : string.Empty;
                            command.ErrorMessage += fail > 0 ? string.Format("\t❗\uFE0F Не завантажено: {0}\r\n", fail) : string.Empty;
                            command.ErrorMessage += servicesWithoutPhoto.Count > 0
                                ? string.Format("\t⚙\uFE0F Без картинки: {0} сервіси ({1})\r\n", servicesWithoutPhoto.Count, string.Join(", ", servicesWithoutPhoto.Select(x => x.ToString()).ToArray()))
                                : string.Empty;
                            command.ErrorMessage += !string.IsNullOrEmpty(serviceWithNoPhotoIds) ? ("⚙\uFE0F Сервіси по яких завантаження картинки завершилося помилкою: " + serviceWithNoPhotoIds + "\r\n") : string.Empty;
                            command.ErrorMessage += notLoaded > 0 ? string.Format("✅ Завантажено картинок: {0}\r\n", notLoaded) : string.Empty;
                        }
                    }
                    else
                    {
                        Logger.Info("Всі сервіси в актуальному стані.");
                        if (command != null)
                        {
                            // Appends rather than replaces, so any text already on the command is
                            // kept.
                            command.ErrorMessage += "Всі сервіси в актуальному стані.";
                        }
                    }
                }

                Logger.InfoFormat("Оновлення сервісів... Об'єм трафіку після завершення операції: {0}", ConnectionManager.CurrentInterfaceTrafficUsage);

                // Status is sent and the final update is posted even when nothing needed updating.
                // Errors other than cancellation go to the catch below, which reports the command as failed.
                SetCommandStatus(client);
                // This final post happens on every path that does not throw, including when no ids
                // were given.
                PostServicesUpdated(true);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception exc)
            {
                // Any other error marks the command failed with the exception message and sends
                // the status, but only when `command` is set, and PostServicesUpdated(true) is not
                // called on this path.
                Logger.Error("Помилка під час оновлення сервісів. " + exc.Message, exc);
                if (command != null)
                {
                    command.ExecutedSuccess = false;
                    command.ErrorMessage = exc.Message;
                    SetCommandStatus(client);
                }
            }
        }

        /// <summary>
        /// Reads "user_id" and "skin_name", but uid is only logged. The skin changes only when
        /// skin_name is given, the kiosk's KioskSkinName property does not name a registered skin,
        /// and skin_name matches the Name of a registered ISkin. With no skin_name, the command
        /// reports failure with an empty error and the status is still sent.
        /// </summary>
        void UpdateSkin(IUpdatesService client, KioskCommand kioskCommand)
        {
            bool succes = false;
            string error = string.Empty;

            string skinName = string.Empty;
            string uid = string.Empty;

            if (!string.IsNullOrEmpty(kioskCommand.RawArgs))
            {
                KioskArguments arguments = new KioskArguments(kioskCommand.RawArgs);

                uid = arguments["user_id"]?.ToString();
                skinName = arguments["skin_name"]?.ToString();
            }
            Logger.InfoFormat("Зміна скіна user_id = {0}, skin = {1}.", uid, skinName);

            var skins = new Dictionary<string, ISkin>();
            // A kiosk property that names a registered skin fixes the skin in place, so every
            // change request is refused.
            var kioskSkinName = kioskData.GetKioskProperty(KioskPropertyKeys.KioskSkinName);

            if (!string.IsNullOrEmpty(skinName))
            {
                try
                {
                    // ToDictionary throws if two skins share a Name. The catch below turns that
                    // into the error text.
                    skins = DependencyManager.DependenciesOfType<ISkin>()
                                             .ToDictionary(o => o.Name, o => o);

                    if (!string.IsNullOrEmpty(kioskSkinName) && skins.ContainsKey(kioskSkinName))
                    {
                        error += "На терміналі заборонено змінювати скін";
                    }
                    else if (skins.ContainsKey(skinName)) // set command skin by name
                    {
                        UpdateSkin(skinName);
                        succes = true;
                    }
                    else { error += $"Скін {skinName} не знайдено."; }
                }
                catch (Exception ex)
                {
                    error = ex.Message;
                }
            }

            if (command != null)
            {
                command.ExecutedSuccess = succes;
                command.ErrorMessage = error;
            }
            SetCommandStatus(client);
        }

        /// <summary>
        /// When callEventsAsync is set, posts the skin-updated callback with the name through
        /// asyncOperation and returns. Otherwise it raises OnSkinUpdated on the calling thread.
        /// </summary>
        void UpdateSkin(string name)
        {
            if (callEventsAsync)
            {
                asyncOperation.Post(skinUpdatedCallback, name);
                return;
            }

            OnSkinUpdated(name);
        }

        /// <summary>
        /// RawArgs is JSON for a TerminalActivity. Input that deserializes to null is thrown as an
        /// ArgumentNullException, and the catch turns it into a failed status.
        /// </summary>
        private void UpdateTerminalActivitySettings(IUpdatesService client, KioskCommand kioskCommand)
        {
            try
            {
                Logger.InfoFormat("Виконання команди на оновлення налаштувань активності терміналу.");
                TerminalActivity activity = JsonConvert.DeserializeObject<TerminalActivity>(kioskCommand.RawArgs);

                if (activity == null)
                {
                    throw new ArgumentNullException("Неможливо виконати команду. Передано неправильні аргументи.");
                }

                // Errors come back through the out parameter rather than as an exception. A
                // non-empty error marks the command failed, yet OnTerminalActivityUpdated is still
                // raised afterwards.
                UpdateShutDownSettings(activity, out string error);

                if (command != null)
                {
                    if (!string.IsNullOrEmpty(error))
                    {
                        command.ErrorMessage += error;
                        command.ExecutedSuccess = false;
                    }
                    else
                    {
                        command.ExecutedSuccess = true;
                    }

                    SetCommandStatus(client);
                }

                OnTerminalActivityUpdated();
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

        private void UpdateTerminalEvaluationSettings(IUpdatesService client, KioskCommand kioskCommand)
        {
            try
            {
                Logger.InfoFormat("Виконання команди на оновлення налаштувань оцінки роботи терміналу...");
                // Preset to false, so a null config from the server leaves the command marked
                // failed, with only the message appended.
                command.ExecutedSuccess = false;
                var evaluationConfig = client.GetEvaluationConfig();
                if (evaluationConfig != null)
                {
                    // The new config is stored in the database first, and
                    // TerminalEvaluationHelper.Reload is called only after that.
                    DependencyManager.Resolve<IDBTerminalEvaluations>().UpdateEvaluationConfig(evaluationConfig);

                    TerminalEvaluationHelper.Reload();

                    command.ErrorMessage += $"Завантажено {evaluationConfig.Count} налаштувань.";
                    command.ExecutedSuccess = true;
                    return;
                }
                command.ErrorMessage += "Не вдалося завантажити налаштування.";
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
            finally
            {
                // The finally block sends the status on every path, including the early return
                // after success.
                SetCommandStatus(client);
                Logger.InfoFormat("Виконання команди на оновлення налаштувань оцінки роботи терміналу завершено.");
            }

        }

        /// <summary>
        /// When "set_ui_resources_to_default" is "1", it clears the override resources. Otherwise
        /// it fetches the resources from the server, stores them and their multimedia, and
        /// downloads media for up to three passes. Both branches then raise the UI resources event.
        /// The status is sent even after an error, but cancellation propagates without a status.
        /// </summary>
        private void UpdateUiResources(IUpdatesService client, KioskCommand kioskCommand)
        {
            Logger.Info("Завантаження словнику UI Resources з сервера...");

            IDBUiResourcesManager dbUiResourcesManager = DependencyManager.Resolve<IDBUiResourcesManager>();
            IDBMultimediaManager dbMultimediaManager = DependencyManager.Resolve<IDBMultimediaManager>();

            int notLoaded = 0;

            try
            {
                bool setToDefault = false;

                if (!string.IsNullOrEmpty(kioskCommand.RawArgs))
                {
                    var param = new KioskArguments(kioskCommand.RawArgs)["set_ui_resources_to_default"];

                    // Only the exact string "1" turns on the reset, so values such as "true" or
                    // "01" leave it off.
                    setToDefault = !string.IsNullOrEmpty(param) && param == 1.ToString();
                }

                if (setToDefault)
                {
                    Logger.Info("Встановлення ресурсів за замовчуванням...");

                    dbUiResourcesManager.ClearOverrideResources();
                }
                else
                {
                    IEnumerable<UiResource> uiResources = client.GetUiResources();

                    if (uiResources != null)
                    {
                        dbUiResourcesManager.UpdateOverrideResources(uiResources);

                        List<Multimedia> multimedias = uiResources.Select(x => x.Multimedia).ToList();

                        dbMultimediaManager.UpdateMultimedia(multimedias);

                        int attemptCount = 0;

                        // Counts the multimedia items for which ValidateMediaFile returns false,
                        // and the download loop is skipped when that count is 0.
                        int validFilesCount = multimedias.Count(x => !MultimediaDownloadManager.ValidateMediaFile(x));

                        if (validFilesCount > 0)
                        {
                            // Each pass passes the whole list to BeginDownload and adds its
                            // result. Example: with 4 items counted, passes returning 3 and then 1
                            // reach 4 and stop after two passes. An exception inside a pass is
                            // swallowed but still counts as a pass.
                            do
                            {
                                try
                                {
                                    notLoaded += MultimediaDownloadManager.BeginDownload(multimedias.ToList(), CommandCancellationToken);
                                }
                                catch (OperationCanceledException)
                                {
                                    throw;
                                }
                                catch (Exception)
                                {
                                    // ignore
                                }

                                attemptCount++;

                            } while (notLoaded < validFilesCount && attemptCount < 3);
                        }
                    }
                }

                // Runs after either branch, so the UI is notified both after a reset and after a
                // download.
                UpdateUiResources();
            }
            catch (OperationCanceledException)
            {
                throw;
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

            Logger.InfoFormat("Завантаження словнику UI Resources з сервера завершено.");
            SetCommandStatus(client);
        }

        /// <summary>
        /// Same dispatch as UpdateSkin(string): it posts through asyncOperation with null state
        /// when callEventsAsync is set, and otherwise raises OnUiResourcesUpdated directly.
        /// </summary>
        void UpdateUiResources()
        {
            if (callEventsAsync)
            {
                asyncOperation.Post(uiResourcesUpdatedCallback, null);
                return;
            }

            OnUiResourcesUpdated();
        }

        /// <summary>
        /// Toggles the UseSecuritySettingsForVirtualPort setting. A missing or empty value is
        /// written as "False", and any other value is parsed and inverted, so "True" becomes
        /// "False". A stored value that Convert.ToBoolean cannot parse throws FormatException,
        /// which the catch reports as a failure.
        /// </summary>
        private void UpdateVirtualPortSecurity(IUpdatesService client)
        {
            try
            {
                Logger.InfoFormat("Выполнение команды на обновление безопасности работы с портами");

                string currentSecurityValue = SettingDbConfig.GetConfigValue(KioskConfigParameters.UseSecuritySettingsForVirtualPort);

                if (string.IsNullOrEmpty(currentSecurityValue))
                {
                    SettingDbConfig.AddToKioskConfigSettings(KioskConfigParameters.UseSecuritySettingsForVirtualPort, "False");
                }
                else
                {
                    bool securityValue = Convert.ToBoolean(currentSecurityValue);
                    SettingDbConfig.AddToKioskConfigSettings(KioskConfigParameters.UseSecuritySettingsForVirtualPort, (!securityValue).ToString());
                }

                if (command != null)
                {
                    command.ExecutedSuccess = true;
                    SetCommandStatus(client);
                }
            }
            catch (Exception exc)
            {
                Logger.Error(exc);
                if (command != null)
                {
                    command.ExecutedSuccess = false;
                    command.ErrorMessage = exc.Message;
                    SetCommandStatus(client);
                }
            }
        }

        /// <summary>
        /// RawArgs is a JSON list of TerminalAd, of which only AdId is used, and each ad is fetched
        /// with its own client.GetAd call. Errors in parsing or fetching are not caught here, so
        /// they leave the method before any status is sent. Results are written to executingCommand
        /// rather than to the shared command.
        /// </summary>
        void DownloadBanners(IUpdatesService client, KioskCommand executingCommand)
        {
            Logger.InfoFormat("Загрузка рекламы... Обьем трафика до начала операции: {0}", ConnectionManager.CurrentInterfaceTrafficUsage);

            List<TerminalAd> ads = JsonConvert.DeserializeObject<List<TerminalAd>>(executingCommand.RawArgs)
                                              .Select(ad => ad.AdId)
                                              .ToList()
                                              .Select(client.GetAd)
                                              .ToList();

            var dbAdManager = DependencyManager.Resolve<IDbAdManager>();

            if (ads.Any())
            {
                Logger.InfoFormat("Количество полученной рекламы для закачки: {0}", ads.Count);

                try
                {
                    int updatedFiles;

                    // download banners
                    var file = ads.SelectMany(ad => ad.Data)
                                  .Where(o => o.Image != null && !o.Image.IsMd5Valid)
                                  .ToArray();

                    if (file.Any())
                    {
                        updatedFiles =
                            MultimediaDownloadManager.BeginDownload(file.Select(o => MultimediaExtension.ConfiguredMultimediaFactory.SetMultimediaUrls(o.Image)).ToList(), CommandCancellationToken);
                    }
                    else
                    {
                        updatedFiles = 0;
                    }

                    executingCommand.ExecutedSuccess = true;
                    executingCommand.ErrorMessage = $"Успешно загружено {updatedFiles} файлов, в загрузке не нуждаются {ads.Count - file.Length} файлов";
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception exception)
                {
                    Logger.Error(exception);

                    executingCommand.ExecutedSuccess = false;
                    executingCommand.ErrorMessage = exception.Message;
                }

                // The database save has its own try, so ads are saved even when the download
                // failed, and a save error replaces the download message.
                try
                {
                    // If any fetched ad carries the deactivate flag, all current ads are
                    // deactivated before the new ones are saved.
                    if (ads.Any(ad => ad.NeedDeactivateCurrentTerminalAds))
                    {
                        Logger.Info("Необхідно деактувати поточну рекламу. Деактивація поточної реклами...");
                        dbAdManager.DeactivateAllAds();
                    }

                    // сохраняем баннеры в БД
                    Logger.Info("Сохраняем баннеры в БД");
                    dbAdManager.UpdateAds(ads);
                    Logger.Info("Баннеры успешно сохранены в БД");
                }
                catch (Exception exception)
                {
                    Logger.Error(exception);

                    executingCommand.ExecutedSuccess = false;
                    executingCommand.ErrorMessage = exception.Message;
                }
            }
            else
            {
                Logger.Info("Полученный список баннеров пуст");
                // ExecutedSuccess is not set in this branch.
                executingCommand.ErrorMessage = "Полученный список баннеров пуст";
            }

            SetCommandStatus(client);

            // Runs after the status is sent, in both the empty and the non-empty case.
            DependencyManager.Resolve<ICachedImageRepository>().ClearCache();
        }

        /// <summary>
        /// Hands the shared command and the client to ExecuteQueryLogic. Every exception, including
        /// cancellation, is caught here and reported with the machine name added to the message,
        /// and the status is sent afterwards in all cases.
        /// </summary>
        void ExecuteQuery(IUpdatesService client)
        {
            Logger.Info("Подготовка к выполнению запроса");
            try
            {
                var logic = new ExecuteQueryLogic(command, client);
                logic.Execute();
            }
            catch (Exception exc)
            {
                Logger.Error(exc);
                Logger.Error(exc.Message, exc.InnerException);

                if (command != null)
                {
                    command.ExecutedSuccess = false;
                    command.ErrorMessage = $"Имя компьтера={Environment.MachineName}; Ошибка={exc.Message};";
                }
            }

            SetCommandStatus(client);
        }
        #endregion
    }
}
