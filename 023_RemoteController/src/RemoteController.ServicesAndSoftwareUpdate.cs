/*
 * Synchronises the terminal's button and service profile with the update server, and checks for,
 * downloads and installs ClickOnce software updates. UpdateServices compares server hashes with
 * local ones, replaces changed services and buttons, and deletes stale ones. It then downloads
 * images for services still marked invalid and for every changed button, retrying each phase up to
 * three passes, and writes a summary into the shared command object. UpdateSoftware resets the
 * update state fields, lets UpdateApplication read the deployment manifest and start an update,
 * then blocks in WaitForUpdateCompleted on UpdateEvent before reporting and possibly shutting down
 * for restart.
 */
using System;
using System.Collections.Generic;
using System.Deployment.Application;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.Threading;
using System.Xml.Linq;
using Interfaces;
using Interfaces.DB;
using Interfaces.Event;
using Interfaces.Modules;
using Interfaces.Network.Loader;
using Garvifen.BusinessObjects.Archiver;
using Garvifen.BusinessObjects.Commands;
using Garvifen.BusinessObjects.Kiosk;
using Garvifen.BusinessObjects.Media;
using Garvifen.BusinessObjects.Service;
using Garvifen.BusinessObjects.Exceptions;
using Garvifen.TerminalServer.UpdatesService;
using Utilities;

namespace RemoteController
{
    /// <summary>
    /// Класс отвечает за обновление данных на терминале
    /// </summary>
    internal partial class RemoteController : IRemoteController, IInitializable
    {
        /// <summary>
        /// Обновление профиля сервисов/комиссий
        /// </summary>
        /// <param name="client"></param>
        private void UpdateServices(IUpdatesService client)
        {
            // Measures the whole profile update; the elapsed time is logged only at the end, after
            // buttons are deleted.
            var stopwatch = Stopwatch.StartNew();

            // Both managers are resolved once and passed into ValidateIntegrity, so every step
            // works through the same instances.
            var serviceManager = DependencyManager.Resolve<IDBServiceManager>();
            var multimediaManager = DependencyManager.Resolve<IDBMultimediaManager>();
            //Временные файлы изображений
            var buttonsMultimedias = new Dictionary<int, List<IMultimedia>>();

            //Получаем хеши кнопок
            Logger.InfoFormat("Получение хешей кнопок с сервера... Обьем трафика до начала операции: {0}", ConnectionManager.CurrentInterfaceTrafficUsage);
            // ToList fetches the server hashes once, so the repeated Any/All scans below do not
            // enumerate the server result again.
            var newButtonsHashes = client.GetButtonHashes().ToList();
            var existingButtonsHashes = ButtonsManager.GetButtonHashes();

            // Selects buttons that exist locally with a different hash, or that do not exist
            // locally at all. Example: local {1:"a", 2:"b"} and server {1:"a", 2:"c", 3:"d"} give
            // ids [2, 3].
            var buttonsInfoToUpdate = newButtonsHashes.Where(nb => existingButtonsHashes.Any(eb => (eb.ButtonId == nb.ButtonId) && (!eb.Hash.Equals(nb.Hash))) ||
                                                              existingButtonsHashes.All(eb => eb.ButtonId != nb.ButtonId))
                                              .Select(x => x.ButtonId)
                                              .ToList();

            // Local buttons missing from the server list, e.g. local id 4 with no server entry.
            // The query has no ToList, so it is only evaluated by the deletion loop at the end of
            // the method.
            var buttonsInfoToDelete = existingButtonsHashes.Where(eb => newButtonsHashes.All(nb => nb.ButtonId != eb.ButtonId))
                                                            .Select(x => x.ButtonId);

            Logger.InfoFormat("Получение новых и измененных кнопок... Обьем трафика до начала операции: {0}", ConnectionManager.CurrentInterfaceTrafficUsage);
            //Начинаем обновление кнопок
            foreach (var id in buttonsInfoToUpdate)
            {
                // One server call per changed button; the record is written to the database before
                // any of its images are downloaded.
                var button = client.GetButtonInfo(id);
                Logger.InfoFormat("Обновление кнопки {0} - {1}", button.ID, button.Name);
                serviceManager.UpdateButtonsInfo(button);

                // Collects only the images this button actually has; the list may stay empty when
                // all five are null.
                var buttonMultimedia = new List<IMultimedia>();

                AddButtonImageToDownloadList(buttonMultimedia, button.HotImage);
                AddButtonImageToDownloadList(buttonMultimedia, button.LogoImage);
                AddButtonImageToDownloadList(buttonMultimedia, button.NormalImage);
                AddButtonImageToDownloadList(buttonMultimedia, button.UniversalImage);
                AddButtonImageToDownloadList(buttonMultimedia, button.TopButtonImage);

                // Dictionary.Add throws if the same button id appears twice in the update list.
                // The collected images are downloaded later, in the third step.
                buttonsMultimedias.Add(id, buttonMultimedia);
            }

            Logger.InfoFormat("Получение новых и измененных кнопок. Обьем трафика после завершения операции: {0}", ConnectionManager.CurrentInterfaceTrafficUsage);
            Logger.InfoFormat("Получение хешей сервисов и комиссий с сервера... Обьем трафика до начала операции: {0}", ConnectionManager.CurrentInterfaceTrafficUsage);
            //Получаем хеши сервисов
            var buffer = client.GetServicesInfoHashZip();
            var serializer = new ArchiverSerializer<List<ServiceInfoHash>>();
            // The service hash list arrives as a compressed archive and is unpacked into a list; a
            // null result skips the whole service and image phase.
            var listHash = serializer.ExtractObject(buffer);

            // updated counts services written to the database; troubleCount counts failures and is
            // reset on every pass, so it ends up holding the last pass only.
            var updated = 0;
            var troubleCount = 0;
            var imageTroubleCount = 0;
            // The two reupload strings gather comma-separated ids of services and buttons whose
            // image download threw, and they feed the command report.
            var serviceListForReupload = string.Empty; // string for CouldNot ServiceIDs then try uppload images
            var buttonListForReupload = string.Empty; // string for CouldNot ButtonsIDs then try uppload images
            var uploadAttempts = 0;

            // When listHash is null, no command report is written here, but stale buttons are
            // still deleted and the command status is still sent.
            if (listHash != null)
            {
                Logger.InfoFormat("С сервера получены хеши для {0} сервисов", listHash.Count);

                // Total server count, taken before filtering, for the "total services" line of the
                // report.
                var all = listHash.Count;

                Logger.Info("Получение списка сервисов, которые нужно загрузить с сервера...");
                // The existing services are keyed by service id, and each value is the stored
                // hash.
                var existing = serviceManager.ExistingServices;
                //Производим поиск сервисов, которые уже существуют в базе данных, но более не приходят в ответ с сервера
                foreach (var item in existing.Select(x => x.Key).Except(listHash.Select(x => x.ServiceId)).ToList())
                {
                    Logger.Info($"Удаляем сервис: {item}");
                    serviceManager.DeleteServiceInfoById(item);
                }

                // Starting at 200 makes the first successful service raise PostServicesUpdated at
                // once. After the reset to 0, another 201 successes are needed before it fires
                // again.
                var txCounter = 200;

                if (existing.Any())
                {
                    // && binds tighter than ||, so a service is kept when it is found with a
                    // different hash or its stored hash is empty. A service missing from the
                    // database leaves eh null and is therefore kept.
                    listHash = listHash.Where(x => existing.TryGetValue(x.ServiceId, out var eh) && eh != x.ServiceHash || string.IsNullOrEmpty(eh))
                                       .ToList(); //Вибираємо тільки ті сервіси, які оновилися, або яких нема в БД
                }

                // If nothing changed, the first step is skipped, but the image step below still
                // runs.
                if (listHash.Count > 0)
                {
                    // Raises the payments-allowed notification once before the download passes; it
                    // does nothing unless the server allowed payments.
                    TriggerServicesPage();
                    do
                    {
                        troubleCount = 0;
                        // uploadAttempts is logged and then incremented, so passes read 0, 1, 2 in
                        // the log. The do-while allows at most three passes.
                        Logger.InfoFormat("Обнаружено {0} сервисов требующих обновления. Попытка обновления ({1})", listHash.Count, uploadAttempts++);

                        foreach (var hash in listHash)
                        {
                            try
                            {
                                Logger.InfoFormat("Получение сервиса №{0} и его комиссий с сервера... Обьем трафика до начала операции: {1}", hash.ServiceId, ConnectionManager.CurrentInterfaceTrafficUsage);
                                // The same check is repeated per item because the filter above is
                                // skipped when the database holds no services at all.
                                existing.TryGetValue(hash.ServiceId, out var ExistingServiceHash);

                                if (string.IsNullOrEmpty(ExistingServiceHash) || hash.ServiceHash != ExistingServiceHash)
                                {
                                    var bufferItem = client.GetServicesInfoItemZip(hash.ServiceId);

                                    // A null item buffer skips the service without counting it as
                                    // updated or as a failure, so it does not cause another pass.
                                    if (bufferItem == null)
                                    {
                                        continue;
                                    }

                                    var fullService = ArchiverSerializer.ExtractObject<ServiceInfo>(bufferItem);

                                    // An archive that unpacks to nothing, or that has no Service,
                                    // is logged and skipped without counting as a failure.
                                    if (fullService is null || fullService.Service is null)
                                    {
                                        Logger.Info($"Не удалось загрузить сервис №{hash.ServiceId}");
                                        continue;
                                    }

                                    Logger.Info($"Удаляем сервис {hash.ServiceId}");
                                    // Removes the old rows first, so the following
                                    // UpdateServiceData writes the service and its commissions in
                                    // their place together with the new hash.
                                    serviceManager.DeleteServiceInfoById(hash.ServiceId);

                                    //Сервис уже был загружен, но его хеш отличается, нужно обновить информацию о сервисе в базе данных терминала
                                    serviceManager.UpdateServiceData(fullService, hash.ServiceHash);

                                    // Only a service whose images are all present and valid is
                                    // marked intact and counts toward the batched UI notification.
                                    if (ValidateIntegrity(fullService.Service.ServiceID, serviceManager, multimediaManager))
                                    {
                                        txCounter++;
                                        if (txCounter > 200)
                                        {
                                            this.PostServicesUpdated();
                                            txCounter = 0;
                                        }
                                    }

                                    Logger.InfoFormat("Получение сервиса №{0} и его комиссий с сервера завершено. Обьем трафика после завершения операции: {1}", hash.ServiceId, ConnectionManager.CurrentInterfaceTrafficUsage);
                                    // Counted only after the service data has been written,
                                    // whether or not its images are valid.
                                    updated++;
                                }
                            }
                            catch (CommunicationObjectFaultedException ex)
                            {
                                // Communication faults, timeouts and any other exception count as
                                // a failure, and the loop moves on to the next service.
                                troubleCount++;
                                Logger.Error("CommunicationObjectFaultedException: " + ex.Message);
                                Logger.Error(ex);
                            }
                            catch (TimeoutException ex)
                            {
                                troubleCount++;
                                Logger.Error("TimeoutException: " + ex.Message);
                                Logger.Error(ex);
                            }
                            catch (OperationCanceledException)
                            {
                                // Cancellation is rethrown so the whole profile update stops
                                // instead of counting as one failed service.
                                throw;
                            }
                            catch (Exception ex)
                            {
                                troubleCount++;
                                Logger.Error(ex);
                            }
                        }

                        //Остались сервисы, которые не удалось загрузить; попробуем еще раз
                        if (troubleCount <= 0)
                        {
                            // A pass with no failures ends the loop. Otherwise the whole filtered
                            // list is processed again, up to the third pass.
                            break; //Нет ничего не обработанного -> выходим из цикла
                        }

                    } while (uploadAttempts < 3);
                }
                else
                {
                    Logger.Info("На сервере не обнаружены сервисы требующие обновления");
                }

                //Загрузка изображений -------------------------------------------------

                {
                    /* Второй шаг: проверка всего профиля и загрузка файлов для сервисов и кнопок. */
                    txCounter = 200;

                    // Services the manager still reports as invalid, including ones whose
                    // integrity check failed in the first step.
                    var invalidItems = serviceManager.NotValidServicesList;
                    if (invalidItems.Any())
                    {
                        // Counters restart so the image step gets its own three passes and its own
                        // notification batching.
                        uploadAttempts = 0;
                        TriggerServicesPage();
                        do
                        {
                            // Reset per pass, so after the loop the string lists only the services
                            // whose download threw on the last pass.
                            serviceListForReupload = string.Empty;
                            Logger.InfoFormat("Обнаружено {0} сервисов требующих загрузки изображения. Попытка обновления ({1})", invalidItems.Count,
                                              uploadAttempts++);
                            foreach (var serviceId in invalidItems)
                            {
                                Logger.InfoFormat("Загрузка файлов для сервиса {0} с FTP... Обьем трафика до начала операции: {1}", serviceId,
                                                  ConnectionManager.CurrentInterfaceTrafficUsage);
                                // Loads the multimedia records for this service; their download
                                // results and errors are read again in the finally block.
                                var multimedia = multimediaManager.MultimediasForService(serviceId);
                                try
                                {
                                    // The value returned by BeginDownload is summed across
                                    // services and buttons and reported as the number of loaded
                                    // images.
                                    imageTroubleCount += MultimediaDownloadManager.BeginDownload(multimedia, CommandCancellationToken);
                                    txCounter++;
                                    if (txCounter > 200)
                                    {
                                        this.PostServicesUpdated();
                                        txCounter = 0;
                                    }
                                }
                                catch (CommunicationObjectFaultedException ex)
                                {
                                    // Builds a comma-separated id list, e.g. "5" and then "5,9";
                                    // the separator is added only when the string is not empty.
                                    serviceListForReupload += (serviceListForReupload.Length > 0 ? "," : "") + serviceId;
                                    Logger.InfoFormat($"Сервис {serviceId} является невалидным, integrity_data = 0");
                                    Logger.Error("Не удалось загрузить файл. CommunicationObjectFaultedException: " + ex.Message);
                                }
                                catch (TimeoutException ex)
                                {
                                    serviceListForReupload += (serviceListForReupload.Length > 0 ? "," : "") + serviceId;
                                    Logger.InfoFormat($"Не удалось загрузить файл. Сервис {serviceId} является невалидным, integrity_data = 0");
                                    Logger.Error("TimeoutException: " + ex.Message);
                                }
                                catch (OperationCanceledException)
                                {
                                    // Cancellation again aborts the whole method instead of being
                                    // recorded against this service.
                                    throw;
                                }
                                catch (Exception ex)
                                {
                                    serviceListForReupload += (serviceListForReupload.Length > 0 ? "," : "") + serviceId;
                                    Logger.Error(ex.Message, ex);
                                    Logger.InfoFormat($"Не удалось загрузить файл. Сервис {serviceId} является невалидным, integrity_data = 0");

                                    // An event is written only when the counter reads 2, which is
                                    // during the second pass, and only for
                                    // MultimediaNotFoundException.
                                    if (uploadAttempts == 2 && ex is MultimediaNotFoundException)
                                    {
                                        EventManager.AddToEventLog(EventSource.Unspecified, EventCode.ServiceNotDownloaded, $"ServId:{serviceId};");
                                    }
                                }
                                finally
                                {
                                    /* Если это последняя попытка, то создаем запись в таблице Event_Log с причиной изменения */
                                    var failedMulti = multimedia?.Where(x => x.DownloadResultId != 0);
                                    if (uploadAttempts == 2 && failedMulti != null && failedMulti.Any())
                                    {
                                        foreach (var item in failedMulti)
                                        {
                                            EventManager.AddToEventLog(EventSource.Unspecified, EventCode.MultimediaDownloadError,
                                                                       $"ServId:{serviceId};{item.MultimediaId}={item.DownloadResultId};{item.ErrorMessage};");
                                        }
                                    }
                                }

                                // The service is marked valid only when none of its multimedia
                                // reports an error; otherwise it stays in NotValidServicesList for
                                // the next pass.
                                if (!multimedia.Any(x => x.HasError))
                                {
                                    Logger.InfoFormat($"Сервис {serviceId} является валидным, integrity_data = 1");
                                    serviceManager.UpdateServiceIntegrity(serviceId, true);
                                }

                                Logger.InfoFormat("Загрузка файлов для сервиса {0} с FTP завершена. Обьем трафика после завершения операции: {1}", serviceId,
                                                  ConnectionManager.CurrentInterfaceTrafficUsage);
                            }

                            // Re-read after each pass, so services marked valid drop out. The loop
                            // stops when the list is empty or after three passes.
                            invalidItems = serviceManager.NotValidServicesList;
                        }
                        while (invalidItems.Any() && uploadAttempts < 3);
                    }

                    // Reset so the button step gets its own three passes.
                    uploadAttempts = 0;

                    /* Третій шаг: загрузка кнопок */
                    do
                    {
                        // Cleared per pass; a non-empty value after the pass is what triggers
                        // another one.
                        buttonListForReupload = string.Empty;
                        Logger.InfoFormat(
                            "Обнаружено {0} кнопок требующих загрузки изображения. Попытка обновления ({1})", buttonsMultimedias.Count,
                            uploadAttempts++);

                        // Each pass downloads images for every changed button again, not only for
                        // the ones that failed before.
                        foreach (var buttonMultimedia in buttonsMultimedias)
                        {
                            var buttonId = buttonMultimedia.Key;

                            Logger.InfoFormat("Загрузка файлов для кнопки {0} с FTP... Обьем трафика до начала операции: {1}", buttonId,
                                              ConnectionManager.CurrentInterfaceTrafficUsage);
                            try
                            {
                                // A button with no images passes an empty list here.
                                imageTroubleCount += MultimediaDownloadManager.BeginDownload(buttonMultimedia.Value, CommandCancellationToken);
                                Logger.InfoFormat($"Файлы для кнопки {buttonId} успешно загружены.");
                                txCounter++;
                                if (txCounter > 200)
                                {
                                    this.PostServicesUpdated();
                                    txCounter = 0;
                                }
                            }
                            catch (CommunicationObjectFaultedException ex)
                            {
                                buttonListForReupload += (buttonListForReupload.Length > 0 ? "," : "") + buttonId;
                                Logger.InfoFormat($"Ошибка при загрузке файлов для кнопки {buttonId}");
                                Logger.Error("Не удалось загрузить файл. CommunicationObjectFaultedException: " + ex.Message);
                            }
                            catch (TimeoutException ex)
                            {
                                buttonListForReupload += (buttonListForReupload.Length > 0 ? "," : "") + buttonId;
                                Logger.InfoFormat($"Ошибка при загрузке файлов для кнопки {buttonId}");
                                Logger.Error("TimeoutException: " + ex.Message);
                            }
                            catch (OperationCanceledException)
                            {
                                throw;
                            }
                            catch (Exception ex)
                            {
                                buttonListForReupload += (buttonListForReupload.Length > 0 ? "," : "") + buttonId;
                                Logger.Error(ex.Message, ex);
                                Logger.InfoFormat($"Ошибка при загрузке файлов для кнопки {buttonId}");

                                // As with services, the not-found event is logged only while the
                                // counter reads 2.
                                if (uploadAttempts == 2 && ex is MultimediaNotFoundException)
                                {
                                    EventManager.AddToEventLog(EventSource.Unspecified, EventCode.ButtonNotDownloaded, $"BtnId:{buttonId};");
                                }
                            }
                            finally
                            {
                                /* Если это последняя попытка, то создаем запись в таблице Event_Log с причиной изменения */
                                var failedMulti = buttonMultimedia.Value?.Where(x => x.DownloadResultId != 0);
                                // Per-file error events for buttons, written on the pass where the
                                // counter reads 2 and only for files with a non-zero
                                // DownloadResultId.
                                if (uploadAttempts == 2 && failedMulti != null && failedMulti.Any())
                                {
                                    foreach (var item in failedMulti)
                                    {
                                        EventManager.AddToEventLog(EventSource.Unspecified, EventCode.ButtonDownloadError, $"BtnId:{buttonId};{item.MultimediaId}={item.DownloadResultId};{item.ErrorMessage};");
                                    }
                                }
                            }

                            // Logged after every button, whether or not its download succeeded.
                            Logger.InfoFormat("Загрузка файлов для кнопки {0} с FTP завершена. Обьем трафика после завершения операции: {1}", buttonId, ConnectionManager.CurrentInterfaceTrafficUsage);
                        }

                    } while (!string.IsNullOrEmpty(buttonListForReupload) && uploadAttempts < 3);

                    // Runs once, after all service and button writes, so that data still
                    // referenced by the steps above is not removed first.
                    serviceManager.ClearUnusedData();
                    Logger.Info($"Успешно обновленно {updated} сервисов");

                    // command is shared state; it is null when the update was not started by a
                    // command, and then no report is built.
                    if (command != null)
                    {
                        // Success requires four things: no service still invalid, no failures in
                        // the last data pass, and no service or button download that threw on the
                        // last pass.
                        command.ExecutedSuccess =
                            invalidItems.Count == 0 && troubleCount == 0 && string.IsNullOrEmpty(serviceListForReupload) &&
                            string.IsNullOrEmpty(buttonListForReupload);
                        // The report is rebuilt from empty and each line is added only when its
                        // count or list is non-empty, so a run with nothing to report leaves an
                        // empty string.
                        command.ErrorMessage = string.Empty;

                        command.ErrorMessage += all > 0 ? $"Всего сервисов: {all}\r\n" : string.Empty;
                        command.ErrorMessage += updated > 0 ? $"\t✅ Обновлено: {updated}\r\n" : string.Empty;
                        // This reflects only the last data pass, because troubleCount is reset at
                        // the start of every pass.
                        command.ErrorMessage += troubleCount > 0 ? $"\t❗\uFE0F Не загружено: {troubleCount}\r\n" : string.Empty;
                        // Lists the ids of services that are still invalid after the image passes,
                        // e.g. "3 services (4, 7, 9)".
                        command.ErrorMessage +=
                            invalidItems.Count > 0
                                ? $"\t⚙\uFE0F Без изображений: {invalidItems.Count} сервисы ({string.Join(", ", invalidItems.Select(x => x.ToString()).ToArray())})\r\n"
                                : string.Empty;
                        command.ErrorMessage += !string.IsNullOrEmpty(serviceListForReupload)
                                                    ? "⚙\uFE0F Сервисы, по которым загрузка изображений завершилась ошибкой: " + serviceListForReupload + "\r\n"
                                                    : string.Empty;
                        command.ErrorMessage += !string.IsNullOrEmpty(buttonListForReupload)
                                                    ? "⚙\uFE0F Кнопки, по которым загрузка изображений завершилась ошибкой: " + buttonListForReupload + "\r\n"
                                                    : string.Empty;
                        // Adds the summed return values of every BeginDownload call from both the
                        // service and the button steps.
                        command.ErrorMessage += imageTroubleCount > 0 ? $"✅ Загружено изображений: {imageTroubleCount}\r\n" : string.Empty;
                    }
                }
            }
            else
            {
                // Button records were already updated above, so only their images are left
                // undownloaded on this path.
                Logger.Info("Параметры сервисов не получены с сервера");
            }

            //Остались кнопки, которые можно удалить
            foreach (var buttonToDelete in buttonsInfoToDelete)
            {
                Logger.InfoFormat("Удаление кнопки {0}", buttonToDelete);
                ButtonsManager.DeleteButton(buttonToDelete);
            }

            stopwatch.Stop();
            // Logs the same duration twice, in milliseconds and in seconds, e.g. 1234.5 ms and
            // 1.235 s.
            Logger.Info($"Час виконання команди оновлення профілю сервісів і комісій: {stopwatch.Elapsed.TotalMilliseconds:0.00} мс ({(stopwatch.Elapsed.TotalMilliseconds / 1000):0.000} c).");
            // The command status is sent on every path that reaches here, including when no
            // service hashes were received.
            SetCommandStatus(client);
            // A final notification with needFullUpdate set is always raised, independent of the
            // batched ones raised during the steps.
            this.PostServicesUpdated(true);
        }

        /// <summary>
        /// Skips null images, so the per-button list holds only images the button actually has.
        /// </summary>
        private static void AddButtonImageToDownloadList(List<IMultimedia> buttonMultimedia, Multimedia m)
        {
            if (m != null)
            {
                buttonMultimedia.Add(m);
            }
        }

        /// <summary>
        /// Returns false when the service has no multimedia at all. It returns true, and stores
        /// integrity as set, only when every file passes ValidateMediaFile; on failure the stored
        /// flag is not changed here.
        /// </summary>
        private bool ValidateIntegrity(int serviceID, IDBServiceManager serviceManager, IDBMultimediaManager multimediaManager)
        {
            var multimediaObjects = multimediaManager.MultimediasForService(serviceID);
            if (multimediaObjects == null || multimediaObjects.Count == 0)
            {
                return false;
            }
            
            if (!multimediaObjects.Any(o => !MultimediaDownloadManager.ValidateMediaFile(o)))
            {
                Logger.InfoFormat($"Сервис {serviceID} является валидным, integrity_data = 1");
                serviceManager.UpdateServiceIntegrity(serviceID, true);
                return true;
            }
            
            Logger.InfoFormat($"Сервис {serviceID} является невалидным, integrity_data = 0");
            return false;
        }
       

        /// <summary>
        /// With asynchronous events enabled, the flag is passed as state to servicesUpdatedCallback
        /// through asyncOperation. Otherwise OnServicesUpdated runs at once on the calling thread.
        /// </summary>
        private void PostServicesUpdated(bool needFullUpdate = false)
        {
            if (this.callEventsAsync)
            {
                this.asyncOperation.Post(this.servicesUpdatedCallback, needFullUpdate);
                return;
            }

            this.OnServicesUpdated(needFullUpdate);
        }

        /// <summary>
        /// Уведомляет об получении от сервера разрешения принимать платежи.
        /// </summary>
        private void TriggerServicesPage()
        {
            // Does nothing unless the server has allowed payments, so repeated calls stay silent
            // until that permission is set.
            if (!this.serverAllowReceivePayments)
            {
                return;
            }

            if (this.callEventsAsync)
            {
                // The asynchronous path posts with null state, because the payments callback needs
                // no argument.
                this.asyncOperation.Post(this.enableReceivePaymentsCallback, null);
                return;
            }

            this.OnEnableReceivePayments();
        }

        /// <summary>
        /// Проверяет обновления ПЗ, загружает их и устанавливает.
        /// </summary>
        private bool UpdateSoftware(IUpdatesService client)
        {
            // Resets the shared result flag and progress log for this run; WaitForUpdateCompleted
            // and the reporting below read both fields.
            this._updateCompletedSuccessfully = false;

            this._updateProgresLog = new List<string>();

            Logger.InfoFormat("Проверка обновления программного обеспечения... Обьем трафика до начала операции: {0}", ConnectionManager.CurrentInterfaceTrafficUsage);
            //Обновление программного обеспечения терминала
            if (command is not null)
            {
                command.ExecutedSuccess = true;
                command.ErrorMessage = null;
            }

            try
            {
                // ApplicationDeployment.IsNetworkDeployed is false when the application was not
                // started through ClickOnce, and then no update can be applied.
                if (ApplicationDeployment.IsNetworkDeployed)
                {
                    var currentVersionString =
                        ApplicationDeployment.CurrentDeployment.CurrentVersion.ToString();

                    Logger.InfoFormat("Перевірка оновлень...");
                    // Cleared before the check; UpdateApplication fills it only when the manifest
                    // version differs from the running one.
                    this._availableVersion = string.Empty;

                    // A fresh progress object per run, tagged with the command id when one exists
                    // so that progress reports can be matched to it.
                    this._updateProgress = new SoftwareUpdateProgress();

                    if (command is not null)
                    {
                        this._updateProgress.KioskCommandID = this.command.KioskCommandID;
                    }

                    // UpdateApplication returns false only when checking the manifest failed;
                    // finding no update still counts as success.
                    if (!this.UpdateApplication() && command is not null)
                    {
                        command.ExecutedSuccess = false;
                    }
                }
                else
                {
                    Logger.Warn("Данное приложение не является приложением ClickOnce");
                    if (command is not null)
                    {
                        command.ExecutedSuccess = false;
                        command.ErrorMessage = "Данное приложение не является приложением ClickOnce";
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                if (command is not null)
                {
                    command.ExecutedSuccess = false;
                    command.ErrorMessage = ex.Message;
                }
            }

            // Blocks on every path, including after an exception, until UpdateEvent is signalled
            // or the command is cancelled. Cancellation can end in an OperationCanceledException.
            this.WaitForUpdateCompleted(this.CommandCancellationToken);

            Logger.InfoFormat("Проверка обновления программного обеспечения завершена. Обьем трафика после завершения операции: {0}", ConnectionManager.CurrentInterfaceTrafficUsage);
            if (command is not null)
            {
                // Appends each progress message collected during the update to the command's error
                // text, one per line.
                foreach (var message in this._updateProgresLog)
                {
                    command.ErrorMessage += message + "\n";
                }
            }

            // Sends the command status before any restart, so the result is reported while the
            // application is still running.
            this.SetCommandStatus(client);

            // After a completed update, the method waits for the default page and then shuts the
            // dispatcher down with ExitReason.Updating so the new version can start.
            if (this._updateCompletedSuccessfully)
            {
                Logger.Info("Перезапуск ПЗ...");
                DefaultPageWaiter.Wait(null, 5);
                DispatcherController.ShutdownDispatcher(ExitReason.Updating, true);
            }

            return this._updateCompletedSuccessfully;
        }

        private void WaitForUpdateCompleted(CancellationToken cancellationToken)
        {
            // Polls UpdateEvent every 200 ms, so a cancellation request is noticed within about
            // that interval.
            while (!UpdateEvent.WaitOne(200, false))
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    //Необходимо отменить обновление
                    Logger.Warn("Скасування оновлення програмного забезпечення...");
                    try
                    {
                        // Asks ClickOnce to cancel the asynchronous update; a failure here is only
                        // logged, so the wait below still happens.
                        ApplicationDeployment.CurrentDeployment.UpdateAsyncCancel();
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex);
                    }

                    // Gives the cancelled update up to 30 seconds to signal. If it does not, the
                    // event is set here so later waits on it do not block.
                    if (!UpdateEvent.WaitOne(30 * 1000, false)) //30 секунд таймаут
                    {
                        UpdateEvent.Set();
                    }

                    // If the update finished successfully before the cancellation took effect, the
                    // method returns normally instead of throwing.
                    if (!this._updateCompletedSuccessfully)
                    {
                        throw new OperationCanceledException("Оновлення програмного забезпечення скасовано");
                    }

                    return;
                }
            }
        }

        private bool UpdateApplication()
        {
            var result = false;
            if (ApplicationDeployment.IsNetworkDeployed)
            {
                // Reset before the check, so WaitForUpdateCompleted blocks until this method or
                // the update process sets it again.
                UpdateEvent.Reset();

                var ad = ApplicationDeployment.CurrentDeployment;

                // Cleared at the start of each check.
                this.inUpdateProcess = false;

                try
                {
                    // -1 makes the first progress callback always differ from the stored value, so
                    // it is always logged.
                    this._updateProgressPercentage = -1;
                    var wc = new WebClient();
                    wc.DownloadProgressChanged += this.AdCheckForUpdateProgressChanged;

                    Logger.Info("Завантаження Application manifest...");
                    // Downloads the deployment manifest from the ClickOnce update location as a
                    // string, synchronously.
                    var manifest = wc.DownloadString(ad.UpdateLocation);
                    Logger.Info("Завантаження Application manifest завершено.");

                    //Remove BOM from xml manifest
                    var doc = XDocument.Parse(this.RemoveBOM(manifest));
                    // Reads the version from the first assemblyIdentity element in the ClickOnce
                    // asm.v1 namespace. First throws when no such element exists, which leads to
                    // the catch below.
                    XNamespace ns = "urn:schemas-microsoft-com:asm.v1";
                    var newVersion = new Version(doc.Descendants(ns + "assemblyIdentity").First().Attribute("version").Value);

                    // Both information phases are reported as 100 percent once the manifest has
                    // been read.
                    this._updateProgress.DownloadingDeploymentInformationProgress =
                        this._updateProgress.DownloadingApplicationInformationProgress = 100;

                    this.SendUpdateSoftwareProgress(this._updateProgress);

                    if (newVersion != ApplicationDeployment.CurrentDeployment.CurrentVersion)
                    {
                        this._availableVersion = newVersion.ToString();
                        Logger.Info(string.Format("Доступне оновлення Версія: {0}. Встановлюємо оновлення...", newVersion));
                        this.BeginUpdate();
                    }
                    else
                    {
                        this.SendMessageToUpdateSoftwareProgress("Оновлення відсутні.");
                        // With no update to install, the event is set at once so
                        // WaitForUpdateCompleted returns without waiting for an update.
                        UpdateEvent.Set();
                    }
                    // Set to true both when an update was started and when none was needed.
                    result = true;
                }
                catch (Exception ex)
                {
                    this.SendMessageToUpdateSoftwareProgress("Не вдалося перевірити оновлення. " + ex.Message);
                    Logger.Error(ex);
                    // Any failure while downloading or parsing sets the event so the waiting
                    // caller is released; the method then returns false.
                    UpdateEvent.Set();
                }
            }
            return result;
        }

        private string RemoveBOM(string xml)
        {
            var i = xml.IndexOf('<');

            // With '<' at index 0, or no '<' at all (index -1), the string is returned unchanged.
            if (i > 0)
            {
                xml = xml.Substring(i, xml.Length - i);
            }

            return xml;
        }

        private void AdCheckForUpdateProgressChanged(object sender, System.Net.DownloadProgressChangedEventArgs e)
        {
            try
            {
                // Logs only when the percentage changes, which keeps repeated events with the same
                // value out of the log.
                if (e.ProgressPercentage != this._updateProgressPercentage)
                {
                    // Uses integer division by 1024, so 5000 bytes are shown as 4K.
                    var message = string.Format("Завантаження: {0}. {1:D}K з {2:D}K завантажено.",
                                                "Application manifest",
                                                (e.BytesReceived / 1024),
                                                (e.TotalBytesToReceive / 1024));
                    Logger.Info(message);

                    this._updateProgressPercentage = e.ProgressPercentage;
                }

                // Forwards every progress event, including ones that were not logged, as
                // application-information download progress.
                this.SendUpdateSoftwareProgressAsync(DeploymentProgressState.DownloadingApplicationInformation, e.ProgressPercentage, null);
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so a progress callback never throws into
                // the download that raised it.
                Logger.Error(ex);
            }
        }
    }
}
