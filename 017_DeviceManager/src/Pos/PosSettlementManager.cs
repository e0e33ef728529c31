/*
 * Runs POS settlement on a schedule. When POS use and auto settlement are both enabled, Initialize
 * calls RegularSettlement, which uses the last success and failure events in the event log to
 * decide whether a settlement is due now. If one is due and allowed, it runs Settlement; otherwise
 * it re-arms a one-shot timer. Every settlement outcome goes through SettlementPerformed, which
 * logs the event, updates the retry and force flags, and plans the next run through
 * PlanNextSettlement. The timer and force flag are static, and ForceSettlement sets the flag and
 * schedules a run one minute later.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Interfaces;
using Interfaces.ClientService;
using Interfaces.DB;
using Interfaces.Device;
using Interfaces.Event;
using Interfaces.PaymentReceiver;
using Interfaces.PosTerminal;
using Interfaces.PosTerminal.Models;
using log4net;
using Garvifen.BusinessObjects.PR;
using Garvifen.BusinessObjects.Payments;
using SettingsConfig;
using Utilities;
using Utilities.ExtensionHelpers;
using Garvifen.BusinessObjects.Enums;

namespace DeviceManager.Pos
{
    public class PosSettlementManager : DeviceManagerBase<IPosTerminal>, IPosSettlementManager
    {
        private readonly IDBEventManager _eventManager;
        private readonly SettingsManager _settingsManager;
        private readonly IPaymentsReceiver _paymentsReceiver;
        private readonly IClientServiceContext _clientServiceContext;

        /// <summary>
        /// One static timer serves all instances; each plan disposes the previous one, so at most
        /// one run is pending.
        /// </summary>
        private static Timer RegularSettlementTimer;
        /// <summary>
        /// volatile makes writes from ForceSettlement callers visible to the timer threads that
        /// read the flag.
        /// </summary>
        private static volatile bool _forceSettlement;
        private bool _retrySettlement;

        /// <summary>
        /// Blocked while the payments receiver is Busy or the client's pay method is of the Service
        /// type.
        /// </summary>
        private bool SettlementAllowed 
            => _paymentsReceiver.State != PrState.Busy &&
               _clientServiceContext.PayMethod.PayMethodType() != (int) Garvifen.BusinessObjects.Payments.PaymentMethodTypes.Service.GetId();

        public PosSettlementManager(IDBEventManager eventManager, SettingsManager settingsManager, IDeviceSearchManager<IPosTerminal> posTerminal, IPaymentsReceiver paymentsReceiver, IClientServiceContext clientServiceContext) : base(posTerminal)
        {
            _eventManager = eventManager;
            _settingsManager = settingsManager;
            _paymentsReceiver = paymentsReceiver;
            _clientServiceContext = clientServiceContext;
        }

        public bool IsInitialized { get; private set; }

        public InitializePriority InitPriority => InitializePriority.Other;

        public bool Initialize()
        {
            if (!_settingsManager.Settings.DeviceSettings.UsePosTerminal) return false;

            if (!_settingsManager.Settings.DeviceSettings.EnableAutoSettlement) return false;

            RegularSettlement();

            IsInitialized = true;
            return IsInitialized;
        }

        public void Uninitialize()
        {
            IsInitialized = false;
        }

        public SettlementOperationResult Settlement(byte? merchantId)
        {
            var result = EventCode.PosSettlementFailed;
            bool settlementSent = false, settlementResult = false;
            string errorMessage = null;

            try
            {
                Logger.Info("Performing Settlement..");

                // false is errorResult, so closePort defaults to true and a connection opened here
                // is closed afterwards. settlementSent is true only if the device was already
                // initialized or opened.
                SendCommand(() =>
                {
                    settlementResult = DeviceManager.Device.Settlement(merchantId);
                    result = settlementResult
                        ? EventCode.PosSettlementSuccess
                        : EventCode.PosSettlementFailed;
                    return settlementResult;
                }, out settlementSent, false);
            }
            catch (Exception e)
            {
                Logger.Error(e.Message, e);
                errorMessage = e.Message + e;
            }

            Logger.Info("Performing Settlement Finished");

            // The message is picked from these two flags; for example, sent but failed gives
            // "Settlement operation failed".
            if (!settlementSent)
                errorMessage = "Failed to connect to the POS";
            else
            {
                errorMessage = settlementResult ? "Ok" : "Settlement operation failed";
            }

            return SettlementPerformed(settlementSent, settlementResult, result, errorMessage);
        }

        /// <summary>
        /// Регулярный процесс проведения сверки с POS, 
        /// конфигурация время выполнения берется согласно конфигурации AutoSettlementTime
        /// </summary>
        private void RegularSettlement()
        {
            var lastSettlementSuccess = _eventManager.GetLastEvent(EventSource.DevicePos, EventCode.PosSettlementSuccess);
            var lastSettlementFailed = _eventManager.GetLastEvent(EventSource.DevicePos, EventCode.PosSettlementFailed);

            // With no settlement event at all, a fake success is recorded and becomes the last
            // success for later runs, and the next run is planned by the default rule.
            if (lastSettlementSuccess == null && lastSettlementFailed == null)
            {
                //если ни одной записи нет, значит еще ни разу не выполняли эту сверку

                SettlementPerformed(true, true, EventCode.PosSettlementSuccess, "initial settlement (fake). Первый баланс проведите вручную, если требуется");
                return;
            }

            // With only failure events, default(DateTime) makes the elapsed time huge, so the
            // period condition below always holds.
            var utcTimeLastQuery = lastSettlementSuccess?.TimeOccured ?? default(DateTime);
            var checkingPeriod = _settingsManager.Settings.DeviceSettings.AutoSettlementPeriodMinutes;
            // This is today's configured time of day. The window below lasts 30 minutes, so with
            // 02:00 configured, a run at 02:10 is due even if the last success was an hour ago.
            var settlementTime = DateTime.Today + _settingsManager.Settings.DeviceSettings.AutoSettlementTime;
            var elapsedTimeSinceLastQuery = DateTime.Now - utcTimeLastQuery;

            //не выполняли сверку указанный период 
            if (elapsedTimeSinceLastQuery >= TimeSpan.FromMinutes(checkingPeriod) ||
                (DateTime.Now >= settlementTime && DateTime.Now <= settlementTime.AddMinutes(30)) ||
                _retrySettlement || _forceSettlement)
            {
                if (SettlementAllowed)
                {
                    Logger.Info("Вот и наступило время делать сверку..");

                    Settlement(null);

                    // The serial check runs on a long-running background task, so it does not hold
                    // up this timer callback.
                    Utilities.Run.OnBackgroundTask(CheckDeviceSerial, TaskCreationOptions.LongRunning);

                }
                else
                {
                    var nextPeriod = TimeSpan.FromMinutes(5);
                    Logger.Info($"Неможливо виконати звірку. модуль прийому платежів зайнятий. PaymentsReceiverState: {_paymentsReceiver.State}");
                    Logger.Info($"Наступна спроба виконати звірку через {nextPeriod}");
                    // Flags are left as they are, so the run in five minutes re-evaluates the same
                    // conditions.
                    PlanNextSettlement(nextPeriod);
                }
                return;
            }

            //выполнять сверку не нужно так.как не прошло достаточно времени от указаного периода

            Logger.Info("Выполнять сверку не нужно так как не прошло достаточно времени от указаного периода.");
            Logger.Info($"Последняя успешная сверка ({utcTimeLastQuery}). Прошло времени ({elapsedTimeSinceLastQuery}). Период ({TimeSpan.FromMinutes(checkingPeriod)}).");
            // Picks the sooner of the period's end and the next configured time. For example, a
            // 60-minute period with the last success 20 minutes ago gives 40 minutes, which is
            // chosen over a settlement time 3 hours away.
            var nextTime = TimeSpan.FromMinutes(checkingPeriod) - (DateTime.Now - utcTimeLastQuery);

            // A configured time that has already passed today moves to the same time tomorrow.
            var settlementTimeNext = settlementTime >= DateTime.Now ? settlementTime : settlementTime.AddDays(1);
            var nextSettlementTime = settlementTimeNext - DateTime.Now;

            var timeRunning = nextTime <= nextSettlementTime ? nextTime : nextSettlementTime;
            PlanNextSettlement(timeRunning);
        }

        private SettlementOperationResult SettlementPerformed(bool settlementSent,
            bool settlementResult, 
            EventCode eventCode,
            string binData = null)
        {
            _eventManager.AddToEventLog(EventSource.DevicePos, eventCode, binData);

            if (!settlementSent)
                Logger.Info("Автоматическая сверка не была отправлена, так как не удалось соедениться с устройством");
            else if (!settlementResult)
                Logger.Info("Автоматическая сверка не была отправлена");
            // Only a successful result clears a forced settlement; a failure keeps it forcing
            // retries.
            if (settlementResult)
            {
                _forceSettlement = false;
            }

            // Any failure sets the retry flag and plans another attempt in 10 minutes; success
            // plans by the default rule.
            _retrySettlement = settlementResult & settlementSent ? false : true;
            TimeSpan? nextSettlementTimeSpan = !(settlementSent & settlementResult) ? new TimeSpan?(TimeSpan.FromMinutes(10.0)) : new TimeSpan?();
            PlanNextSettlement(nextSettlementTimeSpan);

            // A failed result carries the message; a successful one is built without it.
            return settlementResult ? new SettlementOperationResult() : new SettlementOperationResult(binData);
        }

        private void PlanNextSettlement(TimeSpan? period = null)
        {
            // With auto settlement off, only a pending forced settlement still gets a timer.
            if (!_settingsManager.Settings.DeviceSettings.EnableAutoSettlement && !_forceSettlement)
            {
                Logger.Info("Автоматическая сверка выключена");
                return;
            }

            if (!period.HasValue)
            {
                var settlementTime = DateTime.Today + _settingsManager.Settings.DeviceSettings.AutoSettlementTime;

                // Time until the next configured time of day, today or tomorrow; the smaller of
                // this and the checking period is used.
                var nextSettlementTime = settlementTime < DateTime.Now
                    ? settlementTime.AddDays(1) - DateTime.Now
                    : settlementTime - DateTime.Now;

                var checkingPeriod = TimeSpan.FromMinutes(_settingsManager.Settings.DeviceSettings.AutoSettlementPeriodMinutes);

                period = checkingPeriod <= nextSettlementTime ? checkingPeriod : nextSettlementTime;
            }

            Logger.Info($"Запуск задачи на автоматическую сверку через {period}");

            RegularSettlementTimer?.Dispose();
            // A zero interval makes the timer fire once. RegularSettlement then runs on a
            // thread-pool thread, and each of its paths calls PlanNextSettlement again.
            RegularSettlementTimer = new Timer(s=>RegularSettlement(), null, period.Value, TimeSpan.Zero);

        }

        private void CheckDeviceSerial()
        {
            // A separately resolved search manager is opened, checked and disposed; exceptions are
            // only logged.
            using (var deviceManager = DependencyManager.Resolve<IDeviceSearchManager<IPosTerminal>>())
            {
                try
                {
                    if (deviceManager.Open(false))
                        deviceManager.CheckDevice();
                }
                catch (Exception ex)
                {
                    Logger.Error("Не вдалося перевірити серійний номер POS.", ex);
                }
            }
        }

        public void Dispose()
        {
            DeviceManager.Close();
        }

        public void ForceSettlement(string reason)
        {
            Logger.Info($"ForceSettlement по причині: {reason}.");
            _forceSettlement = true;
            // Takes effect even when auto settlement is disabled, since the force flag bypasses
            // that check in PlanNextSettlement.
            PlanNextSettlement(TimeSpan.FromMinutes(1));
        }
    }
}
