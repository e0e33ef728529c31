/*
 * Serializes access to one IPosDevice behind IPosTerminal, adding lock-out, command throttling and
 * payment bookkeeping. A static auto-reset event admits one terminal operation at a time, and most
 * methods hold it only for their own call. Purchase keeps it after a success, so only the
 * following Confirm, Abort's delayed timer or a 5-second unlocker timer releases it. A second
 * static event, taken by SetPaymentOperation, keeps Close from running during purchase/confirm.
 * Every device command passes through SendCommandThrottle, which spaces commands by a delay shared
 * across instances and logs and rethrows exceptions, and device payment-state events are re-raised
 * from this object.
 */
using System;
using System.Linq;
using System.Threading;
using Interfaces.Device;
using Interfaces.PosTerminal;
using Interfaces.PosTerminal.Events;
using Interfaces.PosTerminal.Models;
using log4net;
using SettingsConfig;
using Utilities;

namespace PosTerminal
{
    public class PosTerminal : IPosTerminal
    {
        private readonly SettingsManager _settingsManager;
        private readonly IPosDevice _basePos;
        /// <summary>
        /// Result code that Purchase and Confirm return when the device is not initialized, without
        /// contacting it.
        /// </summary>
        private const int NotConnectedErrorCode = 999;
        private static readonly ILog Logger = LogManager.GetLogger("PosTerminal");
        private static readonly object Locker = new object();
        /// <summary>
        /// Static and auto-reset with an initial signal, so it acts as a process-wide mutex over
        /// terminal commands: a successful WaitOne takes it and Set gives it back. A missing Set
        /// leaves every later operation waiting until TryAcquireOperation times out.
        /// </summary>
        private static readonly AutoResetEvent OperationResetEvent = new AutoResetEvent(true);
        /// <summary>
        /// Held from SetPaymentOperation until a purchase fails, Confirm finishes or a timer
        /// releases it; Close waits on it so the connection is not closed mid-payment.
        /// </summary>
        private static readonly AutoResetEvent PaymentOperationResetEvent = new AutoResetEvent(true);
        private Timer _purchaseConfirmUnlocker;
        private Timer _delayedSetResetEventOnAbort;

        /// <summary>
        /// True only when the ping-on-open setting is explicitly false and the device is a
        /// PosIngenico; a missing settings chain counts as true, which makes this false. Open then
        /// skips the ping unless the caller asks for it.
        /// </summary>
        private bool UseNeedPing =>
            !(_settingsManager?.Settings?.DeviceSettings?.EnablePosPingWhenOpeningAConnection ?? true) &&
            _typesForUseNeedPing.Contains(_basePos?.GetType());

        private Type[] _typesForUseNeedPing = { typeof(PosIngenico) };

        /// <summary>
        /// interval between commands
        /// </summary>
        private static DateTime LastCommandTime;

        /// <summary>
        /// Subscribes to the device's payment-state event so it can be re-raised from this object;
        /// Dispose removes the subscription.
        /// </summary>
        public PosTerminal(SettingsManager settingsManager, IPosDevice basePos)
        {
            _settingsManager = settingsManager;
            _basePos = basePos;
            _basePos.PaymentStateChanged += BasePosOnPaymentStateChanged;
        }

        public event EventHandler<PaymentStateEventArgs> PaymentStateChanged;

        public bool IsInitialized => _basePos.IsInitialized;

        public bool? ІsFound { get; set; }

        public bool IsPreConfirmationSupported => _basePos.IsPreConfirmationSupported;

        /// <summary>
        /// Purchase runs the pre-confirm check only when this is on; missing settings mean off.
        /// </summary>
        protected bool IsPreConfirmValidationEnabled => _settingsManager?.Settings?.DeviceSettings?.UsePreConfirmValidation ?? false;

        public string LibVersion => _basePos.LibVersion;

        private void BasePosOnPaymentStateChanged(object sender, PaymentStateEventArgs e)
        {
            PaymentStateChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Creates the device library only when the terminal is enabled in settings; creation
        /// errors are logged, not thrown, and fall through to the same "POS disabled" message, so
        /// callers test LibCreated afterwards.
        /// </summary>
        private void TryCreateLib()
        {
            if (_settingsManager.Settings.DeviceSettings.UsePosTerminal)
            {
                try
                {
                    _basePos.TryCreateLib(_settingsManager.Settings.DeviceSettings.EnablePosLogs);
                    return;
                }
                catch (Exception ex)
                {
                    Logger.Error(ex.Message, ex);
                }
            }

            Logger.Info("POS disabled");
        }

        /// <summary>
        /// Устанавливает флаг, гарантирующий, что в момент выполнения purchase/confirm операция abort не будет вызвана
        /// </summary>
        public void SetPaymentOperation()
        {
            // Blocks with no timeout until the payment flag is free; each call needs a matching
            // release by UnsetPaymentOperation, a failing Purchase, Confirm or one of the timers,
            // or Close can never proceed.
            PaymentOperationResetEvent.WaitOne();
        }

        /// <summary>
        /// Сбрасывает флаг операции purchase/confirm
        /// </summary>
        public void UnsetPaymentOperation()
        {
            PaymentOperationResetEvent.Set();
        }

        /// <summary>
        /// Открывает соединение с POS-терминалом
        /// </summary>
        /// <param name="comPortNumber">Номер порта</param>
        /// <param name="needPing">Требуется ли провериять связность с терминалом</param>
        public bool Open(byte comPortNumber, bool needPing = false)
        {
            bool operationAcquired = false;
            try
            {
                operationAcquired = TryAcquireOperation(nameof(Open));
                if (!operationAcquired)
                    return false;

                if (IsInitialized)
                    return true;

                // The library is created lazily on first open; if creation fails or the terminal
                // is disabled, the open fails.
                if (!_basePos.LibCreated)
                {
                    TryCreateLib();

                    if (!_basePos.LibCreated)
                        return false;
                }

                // The ping runs only after a successful Open and is skipped solely when
                // UseNeedPing is true and needPing is false; for example a PosIngenico device with
                // ping-on-open disabled and needPing false opens without a ping.
                if (SendCommandThrottle(() => _basePos.Open(comPortNumber, _settingsManager.Settings.DeviceSettings.WaitOperationTimeoutSeconds)))
                    if (!UseNeedPing || UseNeedPing && needPing)
                        SendCommandThrottle(() => _basePos.OpenPing());

                // The result is the device's initialized state rather than the Open return,
                // because a device can mark itself initialized only during the ping, as
                // PosVerifone does over a serial port.
                return IsInitialized;
            }
            finally
            {
                if (operationAcquired)
                    OperationResetEvent.Set();
            }
        }

        /// <summary>
        /// Открывает соединение с POS-терминалом
        /// </summary>
        /// <param name="ipAddress">IP-адрес</param>
        /// <param name="port">Порт</param>
        /// <param name="needPing">Требуется ли провериять связность с терминалом</param>
        public bool Open(string ipAddress, string port, bool needPing = false)
        {
            bool operationAcquired = false;
            try
            {
                operationAcquired = TryAcquireOperation(nameof(Open));
                if (!operationAcquired)
                    return false;

                if (IsInitialized)
                    return true;

                if (!_basePos.LibCreated)
                {
                    TryCreateLib();

                    if (!_basePos.LibCreated)
                        return false;
                }

                if (SendCommandThrottle(() => _basePos.Open(ipAddress, port, _settingsManager.Settings.DeviceSettings.WaitOperationTimeoutSeconds)))
                    if (!UseNeedPing || UseNeedPing && needPing)
                        SendCommandThrottle(() => _basePos.OpenPing());

                return IsInitialized;
            }
            finally
            {
                if (operationAcquired)
                    OperationResetEvent.Set();
            }
        }

        /// <summary>
        /// Завершает соединение с POS-терминалом
        /// </summary>
        public void Close()
        {
            if (!IsInitialized)
                return;

            Logger.Info("Закрытие соединения с POS...");

            // Waits at most 3 s for any purchase/confirm to finish; if one is still in progress
            // the connection stays open.
            if (!PaymentOperationResetEvent.WaitOne(3000))
            {
                Logger.Info("Закриття з'єднання неможливе, POS в процесі оплати.");
                return;
            }

            // Then waits 3 s for the operation flag; on timeout the payment flag just taken is
            // handed back so payments are not blocked.
            if (!OperationResetEvent.WaitOne(3000))
            {
                PaymentOperationResetEvent.Set();
                Logger.Info("Закриття з'єднання неможливе POS зайнятий.");
                return;
            }

            try
            {
                // Rechecked after acquiring both flags, since another caller may have closed the
                // connection while this one waited.
                if (!IsInitialized)
                    return;

                _basePos.Close();
                Logger.Info("Соединение с POS закрыто.");
            }
            catch (Exception exc)
            {
                Logger.Error(exc);
            }
            finally
            {
                // Both flags are released whatever happened, including the early return above and
                // a failing device Close, which is only logged.
                OperationResetEvent.Set();
                PaymentOperationResetEvent.Set();
            }
        }

        /// <summary>
        /// Запрашивает модель POS-терминала
        /// </summary>
        public string GetModel()
        {
            return _basePos.GetModel();
        }

        /// <summary>
        /// Запрашивает серийный номер POS-терминала
        /// </summary>
        public string GetSerial()
        {
            if (!IsInitialized)
                return null;

            bool operationAcquired = false;
            try
            {
                operationAcquired = TryAcquireOperation(nameof(GetSerial));
                if (!operationAcquired)
                    return null;

                return SendCommandThrottle(_basePos.GetSerial);
            }
            finally
            {
                if (operationAcquired)
                    OperationResetEvent.Set();
            }
        }

        /// <summary>
        /// Прерывает выполнение операции Purchase, Confirm и т.д.
        /// </summary>
        public void Abort()
        {
            // Does not take the operation flag, so it can interrupt a purchase that is holding it;
            // the command is spaced by a fixed 2 s instead of the configured delay.
            if (!IsInitialized)
                return;

            SendCommandThrottle(() => _basePos.Abort(), TimeSpan.FromSeconds(2));

            Logger.Info("Abort called");

            // для предотвращения подвисания поскольку не всегда при Abort возвращается код отмены операции
            _delayedSetResetEventOnAbort?.Change(-1, -1);
            // Each Abort replaces the previous timer after stopping it, so only the latest abort's
            // release fires, 2 s later, also cancelling the purchase/confirm unlocker.
            _delayedSetResetEventOnAbort = new Timer(o =>
            {
                PaymentOperationResetEvent.Set();
                OperationResetEvent.Set();
                StopPurchaseConfirmUnlocker();
            }, null, 2000, -1);
        }

        /// <summary>
        /// Отправляет запрос на оплату по карте
        /// </summary>
        /// <param name="sum"></param>
        /// <param name="commissionSum"></param>
        /// <param name="merchantId"></param>
        /// <param name="preConfirmValidation">Метод проверки данных перед подтверждением операции</param>
        public PaymentOperationResult Purchase(decimal sum, decimal commissionSum, byte merchantId, Func<PreConfirmInfo, bool> preConfirmValidation = null)
        {
            if (!IsInitialized)
                return new PaymentOperationResult(false, NotConnectedErrorCode);

            // operationResult decides in finally whether the flags are released now or the
            // operation flag stays held for Confirm.
            bool operationResult = false;
            try
            {
                OperationResetEvent.WaitOne(); // Последовательно выполняем purchase и confirm операции.
                operationResult = SendCommandThrottle(() => _basePos.Purchase(sum, commissionSum, merchantId));

                // Pre-confirm validation runs only after a successful purchase, with the setting
                // on and a delegate supplied; the delegate receives the device's PreConfirmInfo,
                // and its verdict, with amount sum + commissionSum, goes back through
                // PreConfirmValidate and replaces operationResult.
                if (operationResult && IsPreConfirmValidationEnabled && preConfirmValidation != null)
                {
                    var preconfirmInfo = _basePos.GetPreConfirmInfo(new PreConfirmRequestParams());
                    operationResult = SendCommandThrottle(() => _basePos.PreConfirmValidate(() =>
                                    new PreConfirmValidateResult
                                    {
                                        Result = preConfirmValidation(preconfirmInfo),
                                        Amount = sum + commissionSum
                                    }));
                }

                // Payment details are collected on both outcomes so the result carries response
                // codes for logging and for the caller.
                var purchaseInfo = _basePos.CollectPaymentInfo(null);

                // A failed purchase whose device response code is still "0" gets "2001" instead,
                // so the failure result never carries "0".
                if (!operationResult && purchaseInfo.ResponseCode == "0")
                    purchaseInfo.ResponseCode = "2001";

                PrintDebugInfo(purchaseInfo);

                if (!operationResult)
                {
                    Logger.Error("POS Purchase ERROR");
                    
                    // Response code "1023" makes the method ask a resolved IPosSettlementManager,
                    // if any, to force a settlement before returning the failure.
                    if (purchaseInfo.ResponseCode == "1023")
                    {
                        var posSettlementManager = DependencyManager.Resolve<IPosSettlementManager>();
                        posSettlementManager?.ForceSettlement($"ResponseCode = {purchaseInfo.ResponseCode}");
                    }

                    return new PaymentOperationResult(false, purchaseInfo);
                }

                Logger.Info("POS Purchase OK");
                return new PaymentOperationResult(true, purchaseInfo);
            }
            finally // Если операция не удалась сразу выполняем сброс флагов операции
            {
                // On failure, including any exception from the device, both flags are released and
                // the unlocker stopped; on success the operation flag stays held and the unlocker
                // is armed to free it within 5 s if Confirm never comes.
                if (!operationResult)
                {
                    OperationResetEvent.Set();
                    PaymentOperationResetEvent.Set();
                    StopPurchaseConfirmUnlocker();
                }
                else
                {
                    StartPurchaseConfirmUnlocker();
                }
            }
        }

        /// <summary>
        /// Возвращает параметры подтверждения оплаты. 
        /// Для InPASS используется для получения PAN карточки и дополнительной операции подтверждения даты и номера карточки.
        /// Для Ingenico используется перед подтверждением платежа для проверки карты.
        /// Для Verifone не используется!
        /// </summary>
        public PreConfirmInfo GetPreConfirmInfo(PreConfirmRequestParams requestParams)
        {
            return _basePos.GetPreConfirmInfo(requestParams);
        }

        /// <summary>
        /// Отправляет запрос на подтверждение выполнения операции по карте
        /// </summary>
        public PaymentOperationResult Confirm(PaymentInfo paymentInfo)
        {
            if (!IsInitialized)
                return new PaymentOperationResult(false, NotConnectedErrorCode);

            try
            {
                // Succeeding here means no purchase is holding the operation flag, so there is
                // nothing to confirm; the signal just consumed is restored by finally.
                if (OperationResetEvent.WaitOne(0))
                {
                    Logger.Info("Operation is not completed. Confirmation result = False");
                    return new PaymentOperationResult(false, paymentInfo);
                }

                var confirmationResult = false;
                try
                {
                    // Device exceptions are logged and treated as a failed confirmation, so
                    // payment info is still collected and the flags released.
                    confirmationResult = _basePos.Confirm();
                }
                catch (Exception e)
                {
                    Logger.Error(e);
                }

                // paymentInfo is replaced by what the device returns when given the original
                // object.
                paymentInfo = _basePos.CollectPaymentInfo(paymentInfo);

                // As in Purchase, a failed confirm never reports response code "0"; it becomes
                // "2002".
                if (!confirmationResult && paymentInfo.ResponseCode == "0")
                    paymentInfo.ResponseCode = "2002";

                PrintDebugInfo(paymentInfo);

                if (confirmationResult)
                {
                    Logger.Info("POS Confirm OK");
                    return new PaymentOperationResult(true, paymentInfo);
                }

                Logger.Error("POS Confirm ERROR");
                return new PaymentOperationResult(false, paymentInfo);
            }
            finally
            {
                // Confirm closes the purchase/confirm pair: after the initialization check, every
                // path releases both flags and cancels the unlocker.
                OperationResetEvent.Set();
                PaymentOperationResetEvent.Set();
                StopPurchaseConfirmUnlocker();
            }
        }

        /// <summary>
        /// Связность с POS-терминалом
        /// </summary>
        public bool Ping()
        {
            if (!IsInitialized)
                return false;

            // While another operation holds the flag, the terminal is reported reachable without
            // sending anything, so Ping never waits on or disturbs a payment; otherwise it is only
            // throttled, not flagged.
            if (IsBusy)
                return true;

            return SendCommandThrottle(_basePos.Ping);
        }

        public DeviceType DeviceType => _basePos.DeviceType;

        public bool IsBusy
        {
            get
            {
                // Testing an auto-reset event with WaitOne(0) consumes its signal, so it is set
                // straight back; busy means the flag was not available.
                var signalled = OperationResetEvent.WaitOne(0);
                if (signalled)
                    OperationResetEvent.Set();

                return !signalled;
            }
        }

        /// <summary>
        /// CheckConnection, Settlement and UpdateFirmware follow the same pattern as GetSerial:
        /// initialization check, acquire the flag, throttled device call, release in finally.
        /// </summary>
        public bool CheckConnection(int timeout)
        {
            if (!IsInitialized)
                return false;

            bool operationAcquired = false;
            try
            {
                operationAcquired = TryAcquireOperation(nameof(CheckConnection));
                if (!operationAcquired)
                    return false;

                return SendCommandThrottle(() => _basePos.CheckConnection(timeout));
            }
            finally
            {
                if (operationAcquired)
                    OperationResetEvent.Set();
            }
        }

        /// <summary>
        /// Запрос сверки итогов на POS-терминале
        /// </summary>
        public bool Settlement(byte? merchantId)
        {
            if (!IsInitialized)
                return false;

            bool operationAcquired = false;
            try
            {
                operationAcquired = TryAcquireOperation(nameof(Settlement));
                if (!operationAcquired)
                    return false;

                return SendCommandThrottle(() => _basePos.Settlement(merchantId));
            }
            finally
            {
                if (operationAcquired)
                    OperationResetEvent.Set();
            }
        }

        /// <summary>
        /// Обновление программного обеспечения терминала.
        /// После выполнения, POS терминал может быть перезагружен.
        /// 
        /// Обновление устанавливает режим SSL на стороне терминала и генрирует открытый ключ.
        /// Если очистить флешку с программами на терминале, сгенерированный ключ обратно к нам уже не вернуть и работа с терминалом будет невозможна.
        /// 
        /// Использовать эту команду из любого другого класса запрещается!
        /// </summary>
        public bool UpdateFirmware()
        {
            if (!IsInitialized)
                return false;

            bool operationAcquired = false;
            try
            {
                operationAcquired = TryAcquireOperation(nameof(UpdateFirmware));
                if (!operationAcquired)
                    return false;

                return SendCommandThrottle(() => _basePos.UpdateFirmware());
            }
            finally
            {
                if (operationAcquired)
                    OperationResetEvent.Set();
            }
        }

        public void Dispose()
        {
            // Unsubscribes first so no payment-state events are forwarded during or after Close.
            _basePos.PaymentStateChanged -= BasePosOnPaymentStateChanged;
            Close();
        }

        private bool TryAcquireOperation(string operationName)
        {
            // Waits up to twice the configured operation timeout; with 30 s configured, a caller
            // gives up after 60 s and the operation is skipped with a warning.
            var acquiringOperationTimeout = TimeSpan.FromSeconds(_settingsManager.Settings.DeviceSettings.WaitOperationTimeoutSeconds * 2);
            if (OperationResetEvent.WaitOne(acquiringOperationTimeout))
                return true;

            Logger.Warn($"{operationName}: POS зайнятий іншою операцією більше {acquiringOperationTimeout.TotalSeconds} с. Операцію не виконано.");
            return false;
        }

        /// <summary>
        /// Throttle command to avoid timeout exceptions
        /// </summary>
        private T SendCommandThrottle<T>(Func<T> func, TimeSpan? delay = null)
        {
            try
            {
                // Spacing happens before the call, so the delay counts from the start of the
                // previous command, not its end.
                WaitInterval(delay);

                return func.Invoke();
            }
            catch (Exception e)
            {
                Logger.Error(e.Message, e);
                throw;
            }
        }

        /// <summary>
        /// Throttle command to avoid timeout exceptions
        /// </summary>
        private void SendCommandThrottle(Action func, TimeSpan? delay = null)
        {
            try
            {
                WaitInterval(delay);

                func.Invoke();
            }
            catch (Exception e)
            {
                Logger.Error(e.Message, e);
                throw;
            }
        }

        private void WaitInterval(TimeSpan? delay)
        {
            // An explicit delay overrides the configured PosCommandDelayMilliseconds; Abort passes
            // 2 s.
            delay = delay ?? TimeSpan.FromMilliseconds(_settingsManager.Settings.DeviceSettings.PosCommandDelayMilliseconds);
            // Locker and LastCommandTime are static, so spacing is shared by every instance and
            // thread, and sleeping inside the lock makes other callers queue behind it.
            lock (Locker)
            {
                var delta = DateTime.Now - LastCommandTime;
                // For example, with a 300 ms delay and the last command 100 ms ago, the thread
                // sleeps 200 ms; LastCommandTime starts at DateTime.MinValue, so the first command
                // never waits.
                if (delta < delay)
                    Thread.Sleep(delay.Value - delta);

                LastCommandTime = DateTime.Now;
            }
        }

        /// <summary>
        /// Запускает таймер, который принудительно выполнит сброс флагов, 
        /// если от POS терминала не пришло сообщение о успехе/неудаче операции подтверждения
        /// </summary>
        private void StartPurchaseConfirmUnlocker()
        {
            // Any earlier timer is stopped first so at most one unlocker is pending.
            StopPurchaseConfirmUnlocker();

            _purchaseConfirmUnlocker = new Timer(o =>
            {
                // Fires once after 5 s and acts only if the payment flag is still held, releasing
                // it and the operation flag.
                if (!PaymentOperationResetEvent.WaitOne(0))
                {
                    Logger.Info("Purchase Confirm unlocked.");
                    PaymentOperationResetEvent.Set();
                    OperationResetEvent.Set();
                }
            }, null, 5000, -1);
        }

        /// <summary>
        /// Останавливает таймер обеспечивающий сброс флагов выполнения операций
        /// </summary>
        private void StopPurchaseConfirmUnlocker()
        {
            try
            {
                // Change disables the timer before disposal; errors are swallowed because this
                // runs from finally blocks and timer callbacks.
                _purchaseConfirmUnlocker?.Change(-1, -1);
                _purchaseConfirmUnlocker?.Dispose();
                _purchaseConfirmUnlocker = null;
            }
            catch
            {
                // ignored
            }
        }

        private static void PrintDebugInfo(PaymentInfo cardInfo)
        {
            Logger.Info($"POS InvoiceNumber = {cardInfo.InvoiceNum}; RRN = {cardInfo.TransactionRrn}, AuthCode = {cardInfo.AuthCode}");
            Logger.Info($"POS LastErrorCode: {cardInfo.LastErrorCode}, LastResult: {cardInfo.ResultCode}, ResponseCode: {cardInfo.ResponseCode}");
        }
    }
}
