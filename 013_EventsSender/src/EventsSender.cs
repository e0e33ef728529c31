/*
 * Runs a background thread that, every 10 seconds, pushes pending local records to the server and
 * marks them as sent. The records are events, devices, traffic, votes, statistics, locks,
 * configuration history, ratings, bill histories, cassette snapshots and card registrations. A
 * forced send runs the same pass on the caller's thread. The sendPassLock and forceSenderEvent
 * keep forced and background passes from overlapping. The shared _nextConnectDate holds back later
 * steps after a failure. Initialize must come before any pass runs. Uninitialize signals the loop,
 * joins the thread and closes both events.
 */
using AuthorizeLocker;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Archiver;
using Garvifen.BusinessObjects.Bills;
using Garvifen.BusinessObjects.Enums;
using Garvifen.BusinessObjects.Event;
using Garvifen.BusinessObjects.Exceptions;
using Garvifen.BusinessObjects.Kiosk;
using Garvifen.BusinessObjects.Payouts;
using Garvifen.BusinessObjects.PR;
using Garvifen.BusinessObjects.Statistic;
using Garvifen.BusinessObjects.СustomerRatings;
using Garvifen.TerminalServer.EventsService;
using Garvifen.TerminalServer.UpdatesService;
using SettingsConfig;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Utilities;
using Utilities.ExtensionHelpers;
using Interfaces;
using Interfaces.DB;
using Interfaces.Modules;
using Interfaces.PaymentReceiver;
using log4net;
using EventLog = Garvifen.BusinessObjects.Event.EventLog;

namespace EventsSender
{
    // ReSharper disable once InconsistentNaming
    internal class EventsSender : IEventsSender
    {
        #region Fields

        private static readonly ILog log = LogManager.GetLogger("EventsSender");
        /// <summary>
        /// Runs EventsSenderThread; it is created anew on each Initialize.
        /// </summary>
        private Thread senderThread;
        /// <summary>
        /// Stop signal: while reset, the loop keeps waiting 10 seconds between passes; once set,
        /// the loop ends after the current pass.
        /// </summary>
        private ManualResetEvent senderEvent;
        /// <summary>
        /// Set while background passes may run; ForceSendEventsToServer resets it for the length of
        /// a forced send.
        /// </summary>
        private ManualResetEvent forceSenderEvent;
        // Held for the whole of a send pass, so a forced pass and a background pass never run at
        // once.
        private readonly object sendPassLock = new object();
        private IConnectionManager connectionManager;

        public IConnectionManager ConnectionManager
        {
            get { return connectionManager ?? (connectionManager = DependencyManager.Resolve<IConnectionManager>()); }
        }

        private IDBKioskEventManager _eventManager;
        private IDBSettingsConfig _settingsDbConfigManager;
        private Settings _settings;
        /// <summary>
        /// Starts at MinValue so the first pass with RAM logging enabled writes a line at once.
        /// </summary>
        DateTime _nextLogUsedRam = DateTime.MinValue;
        private IDBTerminalEvaluations _evaluationsManager;
        private IDBBillsManager _billsManager;
        private IDBPaymentContext _paymentContextManager;
        private IPaymentsReceiver _paymentsReceiver;
        private ICashSnapshotManager _cashSnapshotManager;
        /// <summary>
        /// Static, so one resolved SettingsManager is shared by every instance of this class.
        /// </summary>
        private static SettingsManager _settingsManager;
        private IWorkChecker _workChecker;

        #endregion Fields

        #region IModule members

        /// <summary>
        /// Инициализирует модуль
        /// </summary>
        /// <returns>True-инициализация произведена успешно
        /// False-ошибки при инициализации модуля</returns>
        public bool Initialize()
        {
            log.Info("Инициализация модуля...");
            // A repeated Initialize first stops the running thread, so only one sender thread is
            // alive at a time.
            if (IsInitialized)
            {
                log.Info("Модуль уже был проинициализирован");
                Uninitialize();
            }

            try
            {
                senderEvent = new ManualResetEvent(false);
                // Created set, so the first loop turn runs a pass right away.
                forceSenderEvent = new ManualResetEvent(true);
                senderThread = new Thread(EventsSenderThread) { Name = "EventsSender" };
                senderThread.SetApartmentState(ApartmentState.STA);
                senderThread.Start();
            }
            catch (Exception e)
            {
                log.Error(e.Message);
            }

            IsInitialized = true;
            log.Info("Инициализация модуля выполнена");
            return true;
        }

        public void Uninitialize()
        {
            log.Info("Деинициализация модуля...");
            try
            {
                if (IsInitialized)
                {
                    // Setting senderEvent ends the loop's 10-second wait. Setting forceSenderEvent
                    // lets the loop run its last turn normally.
                    senderEvent.Set();
                    forceSenderEvent.Set();

                    if (senderThread != null && senderThread.IsAlive)
                    {
                        // Join waits for the pass in progress. This can take minutes, because
                        // SendKioskTraffic sleeps up to 119 seconds before each traffic record.
                        senderThread.Join();
                    }
                    // The events are closed only after the thread has ended, so the loop never
                    // waits on a closed handle.
                    senderEvent.Close();
                    forceSenderEvent.Close();

                    IsInitialized = false;
                    log.Info("Деинициализация модуля выполнена");
                }
                else
                {
                    log.Info("Модуль еще не был проинициализирован");
                }
            }
            catch (Exception e)
            {
                log.Error(e.Message);
            }
        }

        /// <summary>
        /// Инициализирован ли модуль?
        /// </summary>
        public bool IsInitialized { get; private set; }

        /// <summary>
        /// Освобождает ресурсы модуля
        /// </summary>
        public void Dispose()
        {
            // Dispose only stops the module; calling it when not initialized just logs.
            Uninitialize();
        }

        #endregion IModule members

        #region IEventSender members

        /// <summary>
        /// Принудительная отправка данных на сервер
        /// </summary>
        public void ForceSendEventsToServer()
        {
            // Before Initialize, or after Uninitialize, there are no events to signal; the first
            // pass after Initialize sends the records.
            if (!IsInitialized)
            {
                return;
            }

            bool passTaken = false;
            try
            {
                // While reset, the background loop skips its passes, so the forced send runs on
                // the caller's thread. When a pass is already running, the forced send leaves the
                // records to it and to the next pass: waiting for it could deadlock with a caller
                // that holds the database lock the running pass needs.
                forceSenderEvent.Reset();
                log.Info("Force send events to server");
                // TryEnter does not wait. passTaken stays false when the background pass holds the
                // lock, and then this call sends nothing.
                Monitor.TryEnter(sendPassLock, ref passTaken);
                if (passTaken)
                {
                    SendAllInternal();
                }
            }
            finally
            {
                if (passTaken)
                {
                    Monitor.Exit(sendPassLock);
                }
                // Set in finally so background passes resume even when SendAllInternal throws.
                forceSenderEvent.Set();
            }
        }

        #endregion IEventSender members

        #region Properties

        private IDBKioskEventManager EventManager
        {
            get { return _eventManager ?? (_eventManager = DependencyManager.Resolve<IDBKioskEventManager>()); }
        }

        private IDBSettingsConfig SettingsDbConfigManager
        {
            get
            {
                return _settingsDbConfigManager ?? (_settingsDbConfigManager = DependencyManager.Resolve<IDBSettingsConfig>());
            }
        }

        private Settings Setting
        {
            get { return _settings ?? (_settings = DependencyManager.Resolve<SettingsManager>().Settings); }
        }

        private DateTime _nextConnectDate { get; set; }

        private IDBTerminalEvaluations EvaluationsManager
        {
            get { return _evaluationsManager ?? (_evaluationsManager = DependencyManager.Resolve<IDBTerminalEvaluations>()); }
        }

        private IDBBillsManager BillsManager
        {
            get { return _billsManager ?? (_billsManager = DependencyManager.Resolve<IDBBillsManager>()); }
        }

        public IDBPaymentContext PaymentContextManager
        {
            get { return _paymentContextManager ?? (_paymentContextManager = DependencyManager.Resolve<IDBPaymentContext>()); }
        }

        public IPaymentsReceiver PaymentsReceiver
        {
            get { return _paymentsReceiver ?? (_paymentsReceiver = DependencyManager.Resolve<IPaymentsReceiver>()); }
        }

        public ICashSnapshotManager CashSnapshotManager
        {
            get { return _cashSnapshotManager ?? (_cashSnapshotManager = DependencyManager.Resolve<ICashSnapshotManager>()); }
        }

        public static SettingsManager SettingsManager
        {
            get { return _settingsManager ?? (_settingsManager = DependencyManager.Resolve<SettingsManager>()); }
        }

        private IWorkChecker WorkChecker
        {
            get { return _workChecker ?? (_workChecker = DependencyManager.Resolve<IWorkChecker>()); }
        }
        #endregion Properties

        /// <summary>
        /// The seed mixes clock milliseconds with the tick count so that terminals started together
        /// draw different delays and offsets.
        /// </summary>
        private readonly Random _randomGenerator = new Random(DateTime.Now.Millisecond ^ Environment.TickCount);

        private int _periodOffset = -1;

        /// <summary>
        /// Drawn once per instance in the range 0 to 58, because Random.Next excludes its upper
        /// bound. It then stays fixed for the traffic cutoff.
        /// </summary>
        private int PeriodOffset
        {
            get
            {
                if (_periodOffset == -1)
                {
                    _periodOffset = _randomGenerator.Next(0, 59);
                }
                return _periodOffset;
            }
        }

        private void EventsSenderThread()
        {
            // Clears any back-off so the first pass is not deferred.
            _nextConnectDate = DateTime.Now;
            do
            {
                // WaitOne(0) only tests the signal and does not block. A forced send that is
                // running keeps it reset, and one that began after this test holds the pass lock
                // until it ends.
                if (forceSenderEvent.WaitOne(0))
                {
                    lock (sendPassLock)
                    {
                        SendAllInternal();
                    }
                }
            } while (!senderEvent.WaitOne(TimeSpan.FromSeconds(10), false));
        }

        /// <summary>
        /// Each send step goes through ExecuteAction. When one step fails, the later steps see the
        /// new _nextConnectDate and are skipped until it passes. LogUsedRam and the work check run
        /// on every pass, whether or not the server is reachable.
        /// </summary>
        private void SendAllInternal()
        {
            ExecuteAction(SendEvents);
            ExecuteAction(SendKioskDevices);
            ExecuteAction(SendKioskTraffic);
            ExecuteAction(SendKioskSurvey);
            ExecuteAction(SendKioskStatistic);
            ExecuteAction(SendKioskLocks);
            ExecuteAction(SendConnectionSettings);
            ExecuteAction(SendServicesStatistic);
            ExecuteAction(SendTerminalEvaluation);
            ExecuteAction(SendBillReturnHistory);
            ExecuteAction(SendBillMoveHistory);
            ExecuteAction(SendCassetteSnapshots);
            ExecuteAction(SendServiceCardRegistrations);
            LogUsedRam();
            WorkChecker.CheckIfTerminalIsWorking();
        }

        private void SendKioskLocks()
        {
            // Each lock is marked sent by its id only after the whole list has been delivered. If
            // the call throws, none is marked and all are sent again on a later pass.
            var sendedLocks = EventManager.NotClosedKioskLocks;
            if (sendedLocks != null && sendedLocks.Count > 0)
            {
                log.Info("Отправка незакрытых блокировок на сервер...");
                using (IEventsService service = ConnectionManager.EventsService)
                {
                    service.NotClosedKioskLocks(sendedLocks.ToList());
                    log.Info("Отправка незакрытых блокировок на сервер успешно завершена.");
                }

                foreach (var lockTerminal in sendedLocks)
                {
                    EventManager.MarkKioskLockAsSent(lockTerminal.kioskLockId);
                }
            }
        }

        private void SendKioskStatistic()
        {
            var sendedData = EventManager.StatisticsToSend;
            if (sendedData != null && sendedData.Count > 0)
            {
                log.Info("Отправка статистики...");

                using (IEventsService service = ConnectionManager.EventsService)
                {
                    service.NewTerminalStatistics(sendedData);
                    // Marking happens inside the using block, right after the call succeeds. A
                    // failed call leaves the statistics unmarked.
                    EventManager.MarkStatisticsAsSend(sendedData);

                    log.Info("Информация о статистике успешно отправлена на сервер");
                }
            }
        }

        private void SendKioskSurvey()
        {
            List<SurveyVoteData> votes = EventManager.SurveyVotes;
            if (!votes.IsEmpty())
            {
                log.InfoFormat("Отправка голосов {0} шт", votes.Count);

                using (IEventsService service = ConnectionManager.EventsService)
                {
                    service.SaveVotingStatistic(votes);
                }

                // The votes are marked only after the service call returned without throwing.
                EventManager.MarkSurveyVotesAsSend(votes);
                log.InfoFormat("Обьем трафика после завершения операции: {0}", ConnectionManager.CurrentInterfaceTrafficUsage);
            }
        }

        private void SendKioskTraffic()
        {
            KioskTraffic sendedData;
            do
            {
                // The cutoff is UTC now minus 61 plus PeriodOffset minutes, so 61 to 119 minutes
                // back. For example, an offset of 30 gives now minus 91 minutes. The loop ends
                // only when GetTrafficToSend returns null.
                sendedData = EventManager.GetTrafficToSend(DateTime.UtcNow.AddMinutes(-61 - PeriodOffset));
                if (sendedData != null)
                {
                    // Waits a random 1 to 119 seconds before each record. The pass lock stays held
                    // meanwhile, so a forced send in this time sends nothing.
                    Thread.Sleep(TimeSpan.FromSeconds(_randomGenerator.Next(1, 120)));
                    log.InfoFormat("Отправка объема трафика за период {0} ({1} байт)...  Обьем трафика до начала операции: {2}",
                                   sendedData.Period, sendedData.Value, ConnectionManager.CurrentInterfaceTrafficUsage);
                    using (IEventsService service = ConnectionManager.EventsService)
                    {
                        service.NewKioskTraffic(sendedData);
                        log.InfoFormat("Информация о трафике за период {0} успешно отправлена на сервер. Обьем трафика после завершения операции: {1}",
                                       sendedData.Period, ConnectionManager.CurrentInterfaceTrafficUsage);
                    }
                    EventManager.MarkTrafficAsSent(sendedData.KioskTrafficID);
                }
            } while (sendedData != null);
        }

        private void SendKioskDevices()
        {
            KioskDevices kioskDevices;
            do
            {
                // Fetches one device at a time and repeats until EventManager.KioskDevices returns
                // null. Each device is marked by id after it is delivered.
                kioskDevices = EventManager.KioskDevices;
                if (kioskDevices != null)
                {
                    log.InfoFormat("Отправка информации о новом устройстве ({0}) на сервер... Обьем трафика до начала операции: {1}",
                                   kioskDevices.DeviceModel, ConnectionManager.CurrentInterfaceTrafficUsage);
                    using (IEventsService service = ConnectionManager.EventsService)
                    {
                        service.KioskDevicesChanged(kioskDevices);
                        log.InfoFormat("Информация о новом устройстве ({0}) успешно отправлена на сервер. Обьем трафика после завершения операции: {1}",
                                       kioskDevices.DeviceModel, ConnectionManager.CurrentInterfaceTrafficUsage);
                    }
                    EventManager.MarkKioskDeviceAsSent(kioskDevices.KioskDeviceID);
                }
            } while (kioskDevices != null);
        }

        private void SendEvents()
        {
            List<EventLog> sendedData = EventManager.EventLogs;
            if (sendedData != null && sendedData.Count > 0)
            {
                string evtStr = string.Empty;
                string idsStr = string.Empty;
                foreach (EventLog evt in sendedData)
                {
                    // Builds comma-separated lists, for example log ids 5 and 7 give "5, 7". The
                    // event ids are used only for logging, while the log ids are passed to
                    // MarkEventLogsAsSent.
                    evtStr += (string.IsNullOrEmpty(evtStr) ? string.Empty : ", ") + evt.EventID;
                    idsStr += (string.IsNullOrEmpty(idsStr) ? string.Empty : ", ") + evt.EventLogID;
                }

                log.InfoFormat("Отправка событий ({0}) на сервер...  Обьем трафика до начала операции: {1}", evtStr, ConnectionManager.CurrentInterfaceTrafficUsage);

                using (IEventsService service = ConnectionManager.EventsService)
                {
                    // The whole list is serialized by ArchiverSerializer.ArchiveObject and sent in
                    // one call.
                    service.NewEventLogsZip(ArchiverSerializer.ArchiveObject(sendedData));

                    log.InfoFormat("События ({0}) успешно отправлены на сервер. Обьем трафика после завершения операции: {1}", evtStr, ConnectionManager.CurrentInterfaceTrafficUsage);
                }
                // Reached only when the send did not throw, so failed events stay pending for the
                // next pass.
                EventManager.MarkEventLogsAsSent(idsStr);
            }
        }

        private void SendConnectionSettings()
        {
            List<ConnectionSettingsConfig> list = SettingsDbConfigManager.GetSettingsConfig;

            if (list != null && list.Count > 0)
            {
                log.InfoFormat("Отправка информации о конфигурации терминала на сервер...  Обьем трафика до начала операции: {0}", ConnectionManager.CurrentInterfaceTrafficUsage);

                using (IEventsService service = ConnectionManager.EventsService)
                {
                    foreach (ConnectionSettingsConfig connectionSettings in list)
                    {
                        // The same SentDate value goes to the server and to
                        // MarkConfigSettingsAsSent. If one entry fails, it is logged and left
                        // unmarked, and the loop goes on with the rest.
                        connectionSettings.SentDate = DateTime.Now;
                        try
                        {
                            service.SaveConfigConnectionHistory(connectionSettings);
                            SettingsDbConfigManager.MarkConfigSettingsAsSent(connectionSettings.KioskConfigId, connectionSettings.SentDate);
                        }
                        catch (Exception e)
                        {
                            log.ErrorFormat(e.Message);
                        }
                    }
                    log.InfoFormat("Информация успешно отправлена на сервер. Обьем трафика после завершения операции: {0}", ConnectionManager.CurrentInterfaceTrafficUsage);
                }
            }
        }

        private void ExecuteAction(Action action)
        {
            // A step runs only while connected and once the back-off time has passed. Otherwise it
            // is silently skipped this pass.
            if (ConnectionManager.IsConnected && _nextConnectDate <= DateTime.Now)
            {
                try
                {
                    action();
                }
                catch (StatusCodeException ex)
                {
                    log.Error(ex.Message);
                    _nextConnectDate = DateTime.Now.AddMinutes(1);
                }
                catch (CommunicationException ex)
                {
                    log.Info(@"Отправка данных неуспешна, повтор через 10 секунд", ex.InnerException);
                    _nextConnectDate = DateTime.Now.AddSeconds(10);
                }
                catch (Exception ex)
                {
                    log.Error(ex.Message);
                    _nextConnectDate = DateTime.Now.AddMinutes(1);
                }
            }
        }

        private void SendServicesStatistic()
        {
            List<ServiceStatistic> sendedData = EventManager.ServiceStatisticsToSend;
            if (sendedData != null && sendedData.Count > 0)
            {
                log.Info("Відправка service statistics...");

                using (IEventsService service = ConnectionManager.EventsService)
                {
                    service.SendServiceStatistic(sendedData);
                    EventManager.MarkServiceStatisticsAsSend(sendedData);

                    log.Info("Service statistics успішно відправлена на сервер.");
                }
            }
        }

        private void SendTerminalEvaluation()
        {
            // The ratings are marked by RatingId only after SendTerminalEvaluation returned.
            List<TerminalEvaluation> sendedData = EvaluationsManager.GetRatingToSent();
            if (sendedData != null && sendedData.Count > 0)
            {
                log.Info("Відправка Terminal evaluation...");

                using (IEventsService service = ConnectionManager.EventsService)
                {
                    service.SendTerminalEvaluation(sendedData);
                    EvaluationsManager.MarkRatingAsSent(sendedData.Select(x => x.RatingId));

                    log.Info("Terminal evaluation успішно відправлено на сервер.");
                }
            }
        }

        private void SendBillReturnHistory()
        {
            // This step catches its own exceptions, so a failure here is only logged and never
            // sets the ExecuteAction back-off.
            try
            {
                List<ReturnBillToHistory> sendedData = BillsManager.GetReturnBillToHistoryToSend();
                if (sendedData != null && sendedData.Count > 0)
                {
                    log.Info("Відправка Bills return history...");

                    using (IUpdatesService service = ConnectionManager.UpdatesService)
                    {
                        service.SendBillReturnHistory(sendedData);
                        BillsManager.MarkReturnBillAsSent(sendedData.Select(x => x.BillReturnId));

                        log.Info("Bills return history успішно відправлено на сервер.");
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("Помилка під час відправки історії повернень банкнот.", ex);
            }
        }

        /// <summary>
        /// Move history is held back while the payment receiver reports any of these states.
        /// </summary>
        protected readonly PrState[] NotSendBillMoveHistoryStates = { PrState.Idle,
                                                               PrState.Unlocking,
                                                               PrState.Disconnected};

        private void SendBillMoveHistory()
        {
            try
            {
                // A null PaymentsReceiver does not block the send; only a receiver in one of the
                // listed states does.
                if(PaymentsReceiver != null && NotSendBillMoveHistoryStates.Contains(PaymentsReceiver.State))
                {
                    return;
                }
                IList<BillMoveHistory> sendedData = PaymentContextManager.GetBillsMoveHistoryToSend();
                if (sendedData != null && sendedData.Count > 0)
                {
                    log.Info("Відправка Bills move history...");

                    using (IUpdatesService service = ConnectionManager.UpdatesService)
                    {
                        service.SendBillMoveHistory(new BillMoveHistoryDTO
                        {
                            BillMoveHistory = sendedData.ToList()
                        });

                        // Each record is marked by its PayoutBillsMoveHistoryId after
                        // SendBillMoveHistory returned.
                        PaymentContextManager.MarkBillsMoveHistoryAsSend(sendedData.Select(x => x.PayoutBillsMoveHistoryId));

                        log.Info("Bills move history успішно відправлено на сервер.");
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("Помилка під час відправки історії переміщень банкнот.", ex);
            }
        }

        private void SendServiceCardRegistrations()
        {
            try
            {
                // The service is resolved again on every pass and not cached. Failures are logged
                // here, so they never set the back-off.
                DependencyManager.Resolve<ServiceCardRegistrationService>().SendPending();
            }
            catch (Exception ex)
            {
                log.Error("Помилка під час відправки реєстрацій карток входу.", ex);
            }
        }

        private void SendCassetteSnapshots()
        {
            try
            {
                // A null snapshot manager makes this step a no-op.
                if (CashSnapshotManager == null)
                {
                    return;
                }

                CashSnapshotManager.SendSnatshots(true);
            }
            catch (Exception ex)
            {
                log.Error("Помилка під час відправки снапшотів видачі.", ex);
            }
        }

        private void LogUsedRam()
        {
            try
            {
                if (SettingsManager.Settings.LoggerSettings.EnableLogUsedRam && _nextLogUsedRam <= DateTime.Now)
                {
                    // Bytes are divided by 1048576 to give megabytes with two decimals. For
                    // example, 209715200 bytes logs "200.00 MB".
                    log.Info($"Terminal.Dispatcher - виділений об'єм RAM для процесу - {Process.GetCurrentProcess().WorkingSet64/1048576.0:N2} MB");
                    // The next log time moves LogUsedRamInterval hours ahead. An interval of 0
                    // logs on every pass, about every 10 seconds.
                    _nextLogUsedRam = DateTime.Now.AddHours(SettingsManager.Settings.LoggerSettings.LogUsedRamInterval);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

        public InitializePriority InitPriority
        {
            // Reports the Last priority, so the module asks to be initialized after the others.
            get { return InitializePriority.Last; }
        }
    }
}
