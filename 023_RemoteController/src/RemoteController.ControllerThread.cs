/*
 * Runs the controller's background loop, schedules time and command syncs, turns payment receiving
 * on and off, and raises the controller's update events. RemoteControllerThread first checks row
 * counts in the local database to set the _needUpdate* flags, then wakes about once a second until
 * controllerEvent is signaled. On each pass it sends the software version, synchronizes time and
 * runs server commands when the network is up, then rechecks payment receiving. The callback
 * methods take a single object argument so they can be posted through asyncOperation; otherwise
 * the On* methods raise events directly on the controller thread. FillPosData reads the POS serial
 * number on a separate task with a timeout, so a silent POS cannot block a planned connect.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Interfaces;
using Interfaces.DB;
using log4net;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Kiosk;
using SettingsConfig;
using Utilities;
using DependencyManager = Utilities.DependencyManager;

namespace RemoteController
{
    internal partial class RemoteController : IRemoteController, IInitializable
    {
        public string ServerMessage { get; set; }

        /// <summary>
        /// Changed only by CheckReceivePaymentsInternal, right after it raises the matching enable
        /// or disable event, so it records which of the two events was raised last.
        /// </summary>
        public bool ReceivePaymentsEnabled { get; private set; }

        private void OnDisableReceivePayments()
        {
            DisableReceivePayments?.Invoke(this, EventArgs.Empty);
        }

        private void OnEnableReceivePayments()
        {
            EnableReceivePayments?.Invoke(this, EventArgs.Empty);
        }

        private void OnKioskPropertiesUpdated()
        {
            KioskPropertiesUpdated?.Invoke(this, EventArgs.Empty);
        }

        private void OnPlayListUpdated()
        {
            PlayListUpdated?.Invoke(this, EventArgs.Empty);
        }

        private void OnButtonsInfoUpdated()
        {
            ButtonsInfoUpdated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// needFullUpdate is passed to subscribers through ServiceUpdateEventArgs; it is false
        /// unless the caller asks for a full update.
        /// </summary>
        private void OnServicesUpdated(bool needFullUpdate = false)
        {
            ServicesUpdated?.Invoke(this, new Interfaces.Event.ServiceUpdateEventArgs(needFullUpdate));
        }

        private void OnUsersUpdated()
        {
            UsersUpdated?.Invoke(this, EventArgs.Empty);
        }

        private void OnLanguagesUpdated()
        {
            LanguagesUpdated?.Invoke(this, EventArgs.Empty);
        }

        private void OnSkinUpdated(string skinName)
        {
            SkinUpdated?.Invoke(this, new Interfaces.Event.SkinUpdateEventArgs(skinName));
        }

        private void OnUiResourcesUpdated()
        {
            UiResourcesUpdated?.Invoke(this, EventArgs.Empty);
        }

        private void OnTerminalActivityUpdated()
        {
            Logger.InfoFormat("Перезапуск системних таймерів.");
            TerminalActivitiesUpdated?.Invoke(this, EventArgs.Empty);
        }

        private void OnStatisticsTypesUpdated()
        {
            StatisticsTypeUpdated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Both events are raised only when ServiceParamsUpdated has subscribers; with none,
        /// ServicesUpdated is not raised from here either.
        /// </summary>
        private void OnServiceParamsUpdated(bool needFullUpdate = false)
        {
            if (ServiceParamsUpdated != null)
            {
                ServiceParamsUpdated.Invoke(this, EventArgs.Empty);
                ServicesUpdated?.Invoke(this, new Interfaces.Event.ServiceUpdateEventArgs(needFullUpdate));
            }
        }

        #region CallbackMethods

        private void DisableReceivePaymentsCallback(object arg)
        {
            OnDisableReceivePayments();
        }

        private void EnableReceivePaymentsCallback(object arg)
        {
            OnEnableReceivePayments();
        }

        private void KioskPropertiesUpdatedCallback(object arg)
        {
            OnKioskPropertiesUpdated();
        }

        private void PlayListUpdatedCallback(object arg)
        {
            OnPlayListUpdated();
        }

        private void ServicesUpdatedCallback(object arg)
        {
            // Equals(arg, true) is true only for a boxed bool true; null or any other value asks
            // for a partial update.
            OnServicesUpdated(Equals(arg, true));
        }

        private void ButtonsInfoUpdatedCallback(object arg)
        {
            OnButtonsInfoUpdated();
        }

        private void UsersUpdatedCallback(object arg)
        {
            OnUsersUpdated();
        }

        private void LanguagesUpdatedCallback(object arg)
        {
            OnLanguagesUpdated();
        }

        private void StatisticsTypesCallback(object arg)
        {
            OnStatisticsTypesUpdated();
        }

        private void ServiceParamsCallback(object arg)
        {
            OnServiceParamsUpdated();
        }

        private void SkinUpdatedCallback(object arg)
        {
            // A non-string argument becomes a null skin name.
            OnSkinUpdated(arg as string);
        }

        private void OnUiResourcesCallback(object arg)
        {
            OnUiResourcesUpdated();
        }

        #endregion CallbackMethods

        private void ReadKioskProperties()
        {
            try
            {
                // InspectGate holds the interval as text; a missing, empty or non-integer value
                // falls through to the default below.
                string pingValue = KioskData.GetKioskProperty(Interfaces.DB.Enums.KioskPropertyKeys.InspectGate); //Частота проверки порталом состояния киоска
                int pingInterval;
                if (!string.IsNullOrEmpty(pingValue) && int.TryParse(pingValue, out pingInterval))
                {
                    pingFrequency = pingInterval;
                    return;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            // Reached both after an exception and after a value that cannot be parsed.
            pingFrequency = 600; // ping every 10 minutes if something has gone wrong
        }

        protected bool ForceTransitionToServices
        {
            get
            {
                // The property is read once and cached; only the exact text "1" gives true, and
                // later changes in the database are not seen while the cached value is kept.
                if (_forceTransitionToServices == null)
                {
                    var val = KioskData.GetKioskProperty(Interfaces.DB.Enums.KioskPropertyKeys.ForceTransitionToServices);
                    _forceTransitionToServices = (val == "1");
                }
                return _forceTransitionToServices.GetValueOrDefault();
            }
        }

        protected int PingFrequencyAfterError
        {
            get
            {
                // The ping interval is divided by MinErrorPingFrequency and then clamped into the
                // range from MinErrorPingFrequency to MaxErrorPingFrequency; the upper bound is
                // applied last, so it wins if the two limits ever overlap.
                int value = pingFrequency / MinErrorPingFrequency;
                if (value < MinErrorPingFrequency) value = MinErrorPingFrequency;
                if (value > MaxErrorPingFrequency) value = MaxErrorPingFrequency;
                return value;
            }
        }

        #region Time

        #region Public methods

        /// <summary>
        /// Обновление информации о времени
        /// </summary>
        public void UpdateTime()
        {
            // The time zone is checked on every call, even when the time sync itself is skipped
            // below.
            SyncTimeZone();
            // The sync is skipped only if the last one happened within the past minute; a
            // _timeUpdateDate in the future does not count as recent.
            if (DateTime.Now >= _timeUpdateDate && DateTime.Now <= _timeUpdateDate + TimeSpan.FromMinutes(1))
            {
                Logger.InfoFormat("Повторная синхронизация времени не нужна. Текущее время {0}, время последней синхронизации {1}", DateTime.Now, _timeUpdateDate);
                return;
            }
            Logger.InfoFormat("запланирована синхронизация времени при следующем выходе на связь. Текущее время {0}, время последней синхронизации {1}", DateTime.Now, _timeUpdateDate);
            // Setting all three schedule dates to now makes the connect, the command fetch and the
            // time sync due on the controller loop's next pass.
            _nextConnectDate = DateTime.Now;
            _nextGetCommands = DateTime.Now;
            _nextTimeSynchronize = DateTime.Now;
        }

        public void SyncTimeZone()
        {
            // Either zone id is accepted as is; any other local zone is replaced with FLE Standard
            // Time.
            var zones = new string[]{ "FLE Standard Time", "GTB Standard Time" };
            if (zones.Contains(TimeZoneInfo.Local.Id))
            {
                Logger.InfoFormat("Синхронизация часового пояса не требуется");
                return;
            }
            Logger.InfoFormat("Часовой пояс отличается. Текущий пояс: " + TimeZoneInfo.Local.Id);
            Logger.InfoFormat("Установка пояса: FLE Standard Time");
            SystemTime.SetSystemTimeZone("FLE Standard Time");
            Logger.InfoFormat("Текщий часовой пояс: " + TimeZoneInfo.Local.Id);
        }

        /// <summary>
        /// Синхронизация времени
        /// </summary>
        /// <param name="callback"></param>
        public void SyncUpdateTime(RunWorkerCompletedEventHandler callback)
        {
            // Each call creates a new worker; the caller's handler gets RunWorkerCompleted after
            // TimeSynchronizerThread finishes, including its error if it threw.
            var syncThread = new BackgroundWorker();
            syncThread.DoWork += TimeSynchronizerThread;
            syncThread.RunWorkerCompleted += callback;
            syncThread.RunWorkerAsync();
        }

        /// <summary>
        /// Принудительная переотправка команд
        /// </summary>
        public void ForceCommandFetch()
        {
            // Only the connect and command dates are moved; the time-sync date keeps its schedule.
            _nextConnectDate = _nextGetCommands = DateTime.Now;
        }

        #endregion

        #endregion

        #region SystemProperties

        /// <summary>
        /// Each provider below is resolved on first access and then cached in its field; there is
        /// no lock, so two threads reaching a property first at the same time may each resolve one.
        /// </summary>
        protected IDBTerminalDataProvider TerminalDataProvider => _dbTerminalDataProvider ?? (_dbTerminalDataProvider = DependencyManager.Resolve<IDBTerminalDataProvider>());

        protected IDBKioskData DbKioskPropertiesProvider => _dbKioskPropertiesProvider ?? (_dbKioskPropertiesProvider = DependencyManager.Resolve<IDBKioskData>());

        protected Interfaces.PaymentReceiver.IPaymentsReceiver PaymentsReceiver => _paymentsReceiver ?? (_paymentsReceiver = DependencyManager.Resolve<Interfaces.PaymentReceiver.IPaymentsReceiver>());

        protected IEncashmentManager EncashmentManager => _encashmentManager ?? (_encashmentManager = DependencyManager.Resolve<IEncashmentManager>());

        protected IDBKioskEventManager EventManager => _eventManager ?? (_eventManager = DependencyManager.Resolve<IDBKioskEventManager>());

        protected Interfaces.Certificates.ICertificateManager CertificateManager => _certificateManager ?? (_certificateManager = DependencyManager.Resolve<Interfaces.Certificates.ICertificateManager>());

        protected IDBServiceManager ServiceInfoProvider => _dbServiceManager ?? (_dbServiceManager = DependencyManager.Resolve<IDBServiceManager>());

        /// <summary>
        /// Сервисы, находящиеся на техническом перерыве
        /// </summary>
        private IEnumerable<int> ServicesInTechnicalBrake
        {
            // Cached after the first query; assigning null through the setter makes the next read
            // query the provider again.
            get { return _servicesInTechnicalBrake ?? (_servicesInTechnicalBrake = ServiceInfoProvider.GetServicesInTechnicalBrake()); }
            set { _servicesInTechnicalBrake = value; }
        }

        #endregion

        #region ControllerThread

        private void RemoteControllerThread()
        {
            // устанавливает флаг при необходимости  обновления информации которая может появиться в результате отсутствия базы после перезапуска
            try
            {
                // Each flag marks data to download again because its local table is empty, for
                // example after the database was recreated.
                int zeroCount = 0;
                _needUpdateServicesInfo = TerminalDataProvider.ServicesCount == zeroCount;
                _needUpdateUsers = TerminalDataProvider.ServiceUsersCount == zeroCount;
                _needUpdateKioskProperties = TerminalDataProvider.KioskPropertiesCount == zeroCount || HeaderPropertiesDownloadRequired();
                // The playlist is downloaded only when the advertisement player is enabled, even
                // if the table is empty.
                _needUpdatePlayList = (TerminalDataProvider.PlayListFilesCount == zeroCount) && Settings.UISettings.AdvertisementPlayerEnabled;
                _needUpdateAddressList = TerminalDataProvider.AddressesCount == zeroCount;
                // Languages use a row-count threshold instead of an emptiness check, so a partly
                // filled phrase table is also reloaded.
                _needUpdateDefLeng = TerminalDataProvider.LanguagesCount <= 72; //Костыль на проверку количества строчек с фразами
                _needUpdateSurveys = TerminalDataProvider.SurveyQuestionCount == zeroCount;
                _needUpdateBillAcceptInfos = TerminalDataProvider.BillAcceptInfosCuont == zeroCount;
                _needUpdatePaymentMethods = TerminalDataProvider.PaymentMethodsCount == zeroCount;
                // The dictionary is reloaded if either the details table or the blacklist table is
                // empty.
                _needUpdateDetailsDictionary = TerminalDataProvider.DetailsDictionaryCount == zeroCount || TerminalDataProvider.BlacklistDetailsDictionaryCount == zeroCount;
            }
            catch (Exception e)
            {
                // If the counts cannot be read, every flag is set so that all data is downloaded
                // again.
                Logger.Error(e);
                _needUpdateServicesInfo = true;
                _needUpdateUsers = true;
                _needUpdateKioskProperties = true;
                _needUpdatePlayList = true;
                _needUpdateAddressList = true;
                _needUpdateDefLeng = true;
                _needUpdateSurveys = true;
                _needUpdateBillAcceptInfos = true;
                _needUpdatePaymentMethods = true;
                _needUpdateDetailsDictionary = true;
            }

            // WaitOne returns true once controllerEvent is signaled, which ends the loop;
            // otherwise it times out after 1000 ms and the pass runs.
            while (!controllerEvent.WaitOne(1000, false))
            {
                bool connectedToNetwork = ConnectionManager.IsConnected;
                if (connectedToNetwork)
                {
                    // These run in this order on every connected pass; each goes through
                    // ExecuteAction.
                    ExecuteAction(SendSoftVersion);
                    ExecuteAction(SynchronizeTime);
                    ExecuteAction(ExecuteServerCommands);
                }
                // With AllowOfflineWork, payment state is still managed while offline, so payments
                // can stay on or be switched off by the retry rules.
                if (connectedToNetwork || AllowOfflineWork) // Проверка приема платежей
                {
                    CheckReceivePaymentsInternal();
                }
            }
        }

        private void CheckReceivePaymentsInternal()
        {
            // Enabled payments stay on while the server allows them and failed attempts are below
            // RetryCount; otherwise they are switched off.
            if (ReceivePaymentsEnabled)
            {
                if (serverAllowReceivePayments && _abortiveAttemptsCount < Settings.NetworkSettings.RetryCount)
                {
                    return;
                }
                // Waits up to 61 seconds (i from 0 to 60) for a payment in progress to finish,
                // then disables anyway.
                for (int i = 0; i <= 60; i++)
                    if (!Utilities.PaymentProcessing.IsBusy) break;
                    else System.Threading.Thread.Sleep(1000);
                // When callEventsAsync is set, the event is posted to the context captured by
                // asyncOperation instead of being raised on this thread.
                if (callEventsAsync)
                {
                    asyncOperation.Post(disableReceivePaymentsCallback, null);
                }
                else
                {
                    OnDisableReceivePayments();
                }
                // Set after the event, so the next pass will not raise it again.
                ReceivePaymentsEnabled = false;
                return;
            }
            // Payments are re-enabled only with no failed connections, or when offline work is
            // allowed and failed connections remain below RetryCount, and always only with server
            // permission.
            if ((_abortiveAttemptsCount == 0 || (AllowOfflineWork && _abortiveAttemptsCount < Settings.NetworkSettings.RetryCount)))
            {
                if (serverAllowReceivePayments)
                {
                    if (callEventsAsync)
                    {
                        asyncOperation.Post(enableReceivePaymentsCallback, null);
                    }
                    else
                    {
                        OnEnableReceivePayments();
                    }
                    ReceivePaymentsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Fills connectArgs.PosSerialNumber when the POS answers in time; in every other case the
        /// connect goes ahead without it.
        /// </summary>
        private void FillPosData(PlannedConnectArgs connectArgs)
        {
            //локер для предотвращения повторных вызовов по таймеру, пока не заавершено предыдущее заполнение
            if (_posDataTask != null && !_posDataTask.IsCompleted)
            {
                Logger.Warn("Попереднє отримання даних з POS ще не завершено (POS не відповідає). Виходимо на зв'язок без даних POS.");
                return;
            }

            //таймаут ожидания POSа
            TimeSpan timeout = TimeSpan.FromSeconds(Settings.DeviceSettings.WaitOperationTimeoutSeconds * 3);

            //заполняем данные в потоке
            string posSerialNumber = null;

            Logger.Info("Отримуємо дані з POS...");
            // The task writes posSerialNumber through the closure; if the wait times out the task
            // keeps running, its result is dropped, and calls made meanwhile return at the check
            // above.
            _posDataTask = Run.OnBackgroundTask(
                () => {
                    try
                    {
                        posSerialNumber = GetPosSerialNumber();
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Помилка отримання даних з POS.", ex);
                    }
                }, TaskCreationOptions.LongRunning, ThreadPriority.Normal, "RemoteController.PosData"
            );

            //ждем завершения потока в течение таймаута
            if (!_posDataTask.Wait(timeout))
            {
                Logger.Warn($"POS не відповів за {timeout.TotalSeconds} с. Виходимо на зв'язок без даних POS.");
                return;
            }

            //если успели заполнить - выставляем в параметры
            //цель таймаута - избежать зависания выхода на связь (в случае, если POS не завершил длинную командую, почему-то не реагирует или не определяется)
            if (posSerialNumber != null)
            {
                connectArgs.PosSerialNumber = posSerialNumber;
            }

            Logger.Info("Отримання даних з POS завершено.");
        }

        //выполняется в потоке
        private string GetPosSerialNumber()
        {
            // Cached result of Open, so the POS is opened at most once per call, however many
            // checks below ask for it.
            bool? opened = null;

            using (var posManager = DependencyManager.Resolve<Interfaces.PosTerminal.IPosPaymentManager>())
            {
                Func<bool> tryOpenPos = () =>
                {
                    return opened ?? (opened = posManager.Open(false, false)).Value;
                };

                // Opening is attempted early only when no serial is known yet and the manager is
                // idle.
                if (string.IsNullOrEmpty(posManager.LastSerial) && !posManager.IsBusy)
                {
                    tryOpenPos();
                }

                // The device record is looked up by the current LastSerial, which may be empty.
                KioskDevices kioskDevices = DependencyManager.Resolve<Interfaces.DB.IDBKioskDeviceManager>()
                    .GetKioskDevicesBySerial((int)KioskDevices.DeviceType.Pos, posManager.LastSerial);

                // With no device record, no known serial and a failed open, an empty string is
                // returned.
                if (kioskDevices == null && string.IsNullOrEmpty(posManager.LastSerial) && !tryOpenPos())
                {
                    return string.Empty;
                }

                // The serial is returned only for a known device that has a recorded interaction
                // time and a POS that opens; all other cases return null.
                if (kioskDevices != null && (kioskDevices.LastInteractionTime.HasValue && tryOpenPos()))
                {
                    return posManager.LastSerial;
                }

                return null;
            }
        }

        /// <summary>
        /// Необходимо ли загружать значения из шапки платежных реквизитов
        /// </summary>
        /// <returns></returns>
        private bool HeaderPropertiesDownloadRequired()
        {
            // Returns true as soon as any RequiredHeaderPart name is missing as a kiosk property
            // key; if all are present, or the enum has no values, it returns false.
            var requiredHeaderPartTypes = Enum.GetValues(typeof(Interfaces.DB.Enums.RequiredHeaderPart));
            foreach (var headerPartType in requiredHeaderPartTypes)
            {
                if (!DbKioskPropertiesProvider.HasKey(headerPartType.ToString()))
                {
                    return true;
                }
            }
            return false;
        }
        #endregion
    }
}
