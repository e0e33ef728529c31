/*
 * Runs the terminal's payment-receiving cycle. It starts taking cash for the queued client
 * services, switches the bill validator and coin acceptor on and off, closes payments and tears
 * the module down. BeginReceive checks the module state and resets each service's cash, then
 * EnableReceive turns the devices on under EnableReciveLocker, retrying the device calls on
 * failure. Closing goes through CompleteReceive or through the message-box path into
 * CompleteReceiveInternal. Under CompleteReceiveLocker it disables the devices, checks the
 * validator state and the bill-stacking signal, and reschedules itself up to three times before
 * closing and delivering each payment and setting the resulting module state.
 * _completeReceiveEvent is reset when a message-box close starts and set again when its background
 * work ends, so a second close requested meanwhile is dropped.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Interfaces;
using Interfaces.CashValidator;
using Interfaces.CashValidator.Enums;
using Interfaces.CashValidator.Events;
using Interfaces.ClientService;
using Interfaces.Device.CoinAcceptor;
using Interfaces.Event;
using Interfaces.Exceptions;
using Interfaces.PaymentReceiver;
using Interfaces.Printers;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.PR;
using Polly;
using SettingsConfig;
using Utilities;
using Utilities.ExtensionHelpers;

namespace Garvifen.Terminal.Modules
{
    partial class PaymentsReceiver : IPaymentsReceiver, INotifyPropertyChanged, IInitializable
    {
        /// <summary>
        /// Деинициализируем модуль
        /// </summary>
        public void Uninitialize()
        {
            Logger.Info("Деинициализация модуля...");

            try
            {
                // After a successful teardown IsInitialized is false, so a second call only logs
                // that the module is not initialized.
                if (IsInitialized)
                {
                    if (_state == PrState.WaitValidateFlag)
                    {
                        Logger.Info("...ожидаем завершения валидации реквизитов...");

                        // This loop polls every second and has no timeout, so teardown blocks
                        // until another thread moves the state out of WaitValidateFlag.
                        while (_state == PrState.WaitValidateFlag)
                            Thread.Sleep(1000);
                    }

                    // CouldBeClosed is true while receiving or once any cash has been paid, so
                    // collected money is closed into a payment before the devices are shut down.
                    if (CouldBeClosed())
                    {
                        // Waits, polling each second, for a bill that is being stacked or
                        // returned, so the forced close below does not run during a bill movement.
                        while (Validator.IsReceivingMoney)
                        {
                            Logger.Info("...ожидаем завершения принятия(возврата) купюры...");

                            Thread.Sleep(TimeSpan.FromSeconds(1));
                        }

                        Logger.Info("...закрываем открытый платеж...");

                        try
                        {
                            // force: true makes CompleteReceiveInternal close even if the
                            // validator is not in a ready state, and it skips the retry loop. A
                            // failure here is logged and the teardown goes on.
                            CompleteReceive(force: true);
                        }
                        catch (Exception e)
                        {
                            Logger.Info("Помилка при закритті платежа на деініціалізації.", e);
                        }
                    }

                    try
                    {
                        if (Validator != null)
                        {
                            Logger.Info("...деинициализируем купюрник...");
                            // A ValidatorException from closing or unsubscribing marks a validator
                            // error and logs an event, but the rest of the teardown still runs.
                            Validator.Close();
                            UnsubscribeFromValidatorEvents(Validator);
                        }
                    }
                    catch (ValidatorException ve)
                    {
                        Logger.ErrorFormat("{0}. Статус: {1}", ve.Message, ve.ValidatorStatusCode);
                        SetErrorType(PR_DEVICE_ERROR_TYPE.ValidatorError, true);
                        EventManager.AddToEventLog(EventSource.USTC, EventCode.UC_VALIDATOR_ERROR);
                    }

                    // Resolve may give null here, which is guarded, so the printer search handler
                    // is only detached when a factory exists.
                    var printerFactory = DependencyManager.Resolve<IPrinterFactory>();
                    if (printerFactory != null)
                        printerFactory.SearchEnded -= OnPrinterSearchEnded;

                    ClearPrinters();

                    try
                    {
                        // Only the second printer is closed here, on a thread-pool thread so the
                        // teardown does not wait for it. Its PrinterException has to be caught
                        // inside the work item, because the outer catch only covers the queuing
                        // itself.
                        if (Printers.Count > 1 && Printers[1] != null)
                        {
                            Logger.Info("...деинициализируем принтер 2...");
                            ThreadPool.QueueUserWorkItem(w =>
                            {
                                try
                                {
                                    Printers[1].Close();
                                }
                                catch (PrinterException ipe)
                                {
                                    Logger.ErrorFormat("{0}. Статус: {1}", ipe.Message, ipe.StatusCode);
                                    EventManager.AddToEventLog(EventSource.TerminalReceiver, EventCode.TR_PRINTER_ERROR);
                                }
                            });
                        }
                    }
                    catch (PrinterException pe)
                    {
                        Logger.ErrorFormat("{0}. Статус: {1}", pe.Message, pe.StatusCode);
                        EventManager.AddToEventLog(EventSource.TerminalReceiver, EventCode.TR_PRINTER_ERROR);
                    }

                    // The card reader is closed first, and then its device's insert and remove
                    // handlers are detached.
                    if (CardReader != null)
                    {
                        CardReader.Close();
                        CardReader.Device.CardInserted -= OnCardInserted;
                        CardReader.Device.CardRemoved -= OnCardRemoved;
                    }
                    Dispenser?.Dispose();

                    //отключаем события управления модулем
                    ConnectionManager.EnableReceivePayments -= OnEnableReceivePayments;
                    ConnectionManager.DisableReceivePayments -= OnDisableReceivePayments;

                    RemoteController.EnableReceivePayments -= OnEnableReceivePayments;
                    RemoteController.DisableReceivePayments -= OnDisableReceivePayments;

                    _paymentsSender.EnableReceivePayments -= OnEnableReceivePayments;
                    _paymentsSender.DisableReceivePayments -= OnDisableReceivePayments;

                    DependencyManager.Resolve<SettingsManager>().PropertyChanged -= Settings_PropertyChanged;
                    Settings.ValidatorSettings.PropertyChanged -= Settings_PropertyChanged;
                    BillsManager.BillAcceptInfosUtpdated -= BillAcceptInfosUtpdated;

                    // Resetting the state to WaitForReady and the error to NotInitialized before
                    // clearing IsInitialized lets a later initialization start from a clean state.
                    _state = PrState.WaitForReady;
                    _errorType = PR_ERROR_TYPE.NotInitialized;

                    IsInitialized = false;

                    Logger.Info("Деинициализация модуля выполнена");
                }
                else
                {
                    Logger.Info("Модуль еще не был проинициализирован");
                }
            }
            catch (Exception e)
            {
                // Only the message is logged. Any step after the failing one is skipped, and
                // IsInitialized stays true in that case.
                Logger.Error(e.Message);
            }
        }

        /// <summary>
        /// Detaches this module's handlers from each validator event listed below, and returns at
        /// once for null. Removing a handler that was never attached has no effect on a C# event,
        /// so the method can run on a validator that was only partly subscribed.
        /// </summary>
        private void UnsubscribeFromValidatorEvents(ICashValidator validator)
        {
            if (validator == null)
            {
                return;
            }

            Logger.Debug($"Відписка від подій валідатора ({validator.GetType().Name}).");

            validator.AcceptingBill -= OnValidatorAcceptingBill;
            validator.BillJammed -= ValidatorOnBillJammed;
            validator.BillReturned -= ValidatorOnBillReturned;
            // BillStacked carries two handlers, and both are removed.
            validator.BillStacked -= OnBillStacked;
            validator.BillStacked -= ReceivedBillFromValidator;
            validator.BillTransferedToStacker -= OnBillTransferedToStacker;
            validator.Busy -= ValidatorOnBusy;
            validator.CassetteFull -= ValidatorOnCassetteFull;
            validator.CassetteRemoved -= ValidatorOnCassetteRemoved;
            validator.Cheated -= ValidatorOnCheated;
            validator.Disabled -= ValidatorOnDisabled;
            validator.EscrowBill -= OnValidatorEscrowBill;
            validator.Failure -= ValidatorOnFailure;
            validator.HoldingBill -= ValidatorOnHoldingBill;
            validator.Idling -= OnValidatorIdle;
            validator.Initializing -= OnValidatorInitializing;
            validator.Pause -= ValidatorOnPause;
            validator.PowerUp -= ValidatorOnPowerUp;
            validator.RejectingBill -= ValidatorOnRejectingBill;
            validator.ReturningBill -= ValidatorOnReturningBill;
            validator.StackingBill -= ValidatorOnStackingBill;
            validator.ValidatorError -= ValidatorOnValidatorError;
            validator.HopperJammed -= ValidatorHopperJammed;
            validator.PayoutHalted -= ValidatorPayoutHalted;
            validator.NoteHeldInBezel -= ValidatorOnNoteHeldInBezel;
            validator.BillDispensed -= ValidatorOnBillDispensed;
            validator.BillDispensing -= ValidatorOnBillDispensing;
            validator.NoteStored -= ValidatorOnNoteStored;
            validator.ErrorDuringPayout -= ValidatorOnErrorDuringPayout;
            validator.SmartEmptied -= ValidatorOnSmartEmptied;
            validator.OnResetedEvent -= ValidatorOnResetedEvent;
            validator.VlaidatorBlocked -= ValidatorOnVlaidatorBlocked;

            Logger.Debug($"Відписка від подій валідатора завершена ({validator.GetType().Name}).");
        }

        /// <summary>
        /// Начать процесс приема
        /// </summary>
        /// <param name="cancellationToken">
        /// A cancellation token to cancel an operation.
        /// If a cancel is requested, receiving is not enabled.
        /// </param>
        public void BeginReceive(CancellationToken? cancellationToken = null)
        {
            // With no client services queued, the method returns quietly and leaves the devices as
            // they are.
            if (ClientServiceManager.ClientServices.Count == 0)
                return;

            // Receiving can only start from HasService. Any other state is logged and recorded as
            // a validator error, and then the method throws.
            if (_state != PrState.HasService)
            {
                Logger.ErrorFormat("{0}. Статус: {1}", "Модуль не готов к приему платежа", ValidatorStatusCode.NotReady);
                SetErrorType(PR_DEVICE_ERROR_TYPE.ValidatorError, true);
                EventManager.AddToEventLog(EventSource.USTC, EventCode.UC_VALIDATOR_ERROR);
                throw new Exception("Модуль не готов к приему платежа");
            }

            foreach (var serviceVariable in ClientServiceManager.ClientServices)
            {
                // Cancellation is checked before each service and again before enabling the
                // devices. A cancel therefore leaves the devices off, while services already reset
                // stay reset.
                if (cancellationToken?.IsCancellationRequested == true)
                    return;

                // A single service with a non-positive id or null Properties aborts the whole call
                // with an exception, after the services before it in the list were already reset.
                if (serviceVariable.ServiceId <= 0 || serviceVariable.Properties == null)
                    throw new Exception("Реквизиты не указаны");

                Logger.InfoFormat("Сервис: #{0}. Платеж #{1}. Реквизиты: {2}", serviceVariable.ServiceId, serviceVariable.KioskLockId, serviceVariable.PropsStrHidden);

                // An inactive service only raises the unavailable notice and is skipped. The
                // devices are still enabled afterwards for the remaining services, even if every
                // service was inactive.
                if (serviceVariable.Service == null)
                {
                    SetState(PrState.HasService);
                    OnServiceUnavailable();
                    Logger.WarnFormat("Сервис #{0} неактивен. Прием платежа невозможен", serviceVariable.ServiceId);
                    continue;
                }

                Logger.InfoFormat("Сервис #{0} активен. Прием платежа возможен", serviceVariable.ServiceId);

                // The cash total and open time start from zero. _payBegin is stamped for each
                // active service, so it ends up holding the time of the last one, which
                // CheckAndReportValidatorIssue measures from.
                serviceVariable.TotalCashSum = 0;
                serviceVariable.PayOpenTime = null;
                _payBegin = DateTime.Now;

                UpdatePaymentInfo(serviceVariable);
            }

            if (cancellationToken?.IsCancellationRequested == true)
                return;

            // The first service becomes the current item, which EnableReceive reads for the
            // fixed-price coin limit.
            ClientServiceManager.CurrentIndex = 0;

            EnableReceive();
        }

        /// <summary>
        /// Продолжить прием средств
        /// </summary>
        public void ContinueReceive()
        {
            // Unlike BeginReceive, this re-enables the devices without resetting any service's
            // cash total or open time.
            EnableReceive();
        }

        /// <summary>
        /// Pause receive process
        /// </summary>
        public void PauseReceive()
        {
            try
            {
                // EnableReciveLocker serializes this with EnableReceive, so pause and enable
                // commands to the devices do not interleave. Exit runs in finally.
                EnableReciveLocker.Enter();

                // A bill still held in escrow is handed back before the validator is disabled.
                if (Validator.InHoldingState)
                {
                    Validator.ReturnBill();
                }

                //Отключаем для процесса отмены платежей
                Validator.Disable();
                // The coin acceptor is only disabled when Open(false) returns true.
                if (CoinAcceptorManager.Open(false))
                {
                    CoinAcceptorManager.Device.DisableReceive();
                }
                // Returning to HasService lets BeginReceive be accepted again. A
                // ValidatorException is recorded as a device error, while other exceptions are
                // only logged.
                SetState(PrState.HasService);
            }
            catch (ValidatorException ve)
            {
                Logger.ErrorFormat("{0}. Статус: {1}", ve.Message, ve.ValidatorStatusCode);
                SetErrorType(PR_DEVICE_ERROR_TYPE.ValidatorError, true);
                EventManager.AddToEventLog(EventSource.USTC, EventCode.UC_VALIDATOR_ERROR);
            }
            catch (Exception e)
            {
                Logger.Error(e.Message);
            }
            finally
            {
                EnableReciveLocker.Exit();
            }
        }

        /// <summary>
        /// Enable receive
        /// </summary>
        private void EnableReceive()
        {
            // Validation is set by CompleteReceiveInternal while it closes payments, so enabling
            // receipt during a close is refused.
            if (State == PrState.Validation)
            {
                Logger.Warn("Модуль в процесі закриття платежу. Прийом платежу неможливий.");
                return;
            }

            try
            {
                EnableReciveLocker.Enter();

                // OnPaymentAllowed fires only when payment is allowed and the validator is neither
                // holding a bill nor taking money in.
                if (IsPaymentAllowed
                    && !Validator.InHoldingState
                    && !Validator.IsReceivingMoney)
                    OnPaymentAllowed();

                try
                {
                    var hasError = false;

                    // The device block runs up to three times, waiting 5 s and then 10 s between
                    // attempts. Each failure sets hasError and shows the validation window. If the
                    // third attempt throws, the exception reaches the catches below and the state
                    // does not become ReceivingPayment.
                    Policy
                    .Handle<Exception>()
                    .WaitAndRetry(
                        new[]
                        {
                            TimeSpan.FromSeconds(5),
                            TimeSpan.FromSeconds(10)
                        }, (outcome, timespan) =>
                        {
                            hasError = true;
                            uiManager.ShowValidationWindow();
                            Logger.Error($"Памилка: {outcome.Message}. Наступна спроба через {timespan.TotalSeconds} секунд.");
                        })
                    .Execute(() =>
                    {

                        // On a validator that can pay out, payout is enabled before bill
                        // acceptance.
                        if (Validator.IsPayout)
                            Validator.EnablePayout();

                        Validator.Enable(true);

                        if (CoinAcceptorManager.Open(false))
                        {
                            CoinAcceptorManager.Device.EnableReceive();
                            // For a fixed-price service, the coin acceptor's largest accepted coin
                            // is limited to MaxPossibleCash.
                            if (ClientServiceManager.CurrentItem.IsFixedPrice)
                                CoinAcceptorManager.Device.SetMaxNominal(ClientServiceManager.CurrentItem.MaxPossibleCash);
                            // Removing and then adding the handler leaves exactly one
                            // subscription, however often EnableReceive runs through
                            // ContinueReceive or the retries.
                            CoinAcceptorManager.Device.CoinAccepted -= DeviceOnCoinAccepted;
                            CoinAcceptorManager.Device.CoinAccepted += DeviceOnCoinAccepted;
                        }
                    });

                    // The validation window is closed only if it was opened by a failed attempt
                    // that was later followed by success.
                    if (hasError)
                    {
                        uiManager.CloseDialog();
                    }

                    // The state becomes ReceivingPayment only once every device call above has
                    // succeeded.
                    SetState(PrState.ReceivingPayment);
                    OnPaymentStarted(null);
                }
                catch (ValidatorException ve)
                {
                    Logger.ErrorFormat("{0}. Статус: {1}", ve.Message, ve.ValidatorStatusCode);
                    SetErrorType(PR_DEVICE_ERROR_TYPE.ValidatorError, true);
                    EventManager.AddToEventLog(EventSource.USTC, EventCode.UC_VALIDATOR_ERROR);
                }
                catch (Exception e)
                {
                    Logger.Error(e.Message);
                }
            }
            finally
            {
                EnableReciveLocker.Exit();
            }
        }

        /// <summary>
        /// Each accepted coin is reported through the same OnBillStacked path as a bill, as a UAH
        /// amount of type Coins, so coins add to the payment the same way notes do.
        /// </summary>
        private void DeviceOnCoinAccepted(object sender, CoinAcceptorCoinEventArgs e)
        {
            //сообщаем в систему прием МОНЕТ
            OnBillStacked(sender, new BillStackedEventArgs(e.CoinValue, ValidatorCurrency.UAH, BillType.Coins, false));
        }

        /// <summary>
        /// Copies each public property of PayInfo into the service's variables by exact,
        /// case-sensitive name match. A matching variable gets the new value and is marked Current;
        /// otherwise a new Current variable is added. For example, a property Amount holding 50
        /// either updates the variable "Amount" to 50 or appends Variable("Amount", 50, Current).
        /// </summary>
        private static void UpdatePaymentInfo(IClientService serviceVariable)
        {
            var paymentInfo = serviceVariable.PayInfo;

            var properties = paymentInfo.GetType().GetProperties();

            foreach (var pi in properties)
            {
                var variable = serviceVariable.Variables.FirstOrDefault(var => var.Name == pi.Name);

                var method = pi.GetGetMethod();
                // GetGetMethod() returns null for a property without a public getter, and such a
                // property is skipped.
                if (method == null) continue;

                var val = method.Invoke(paymentInfo, null);

                if (variable != null)
                {
                    variable.Value = val;
                    variable.VarType = VariableType.Current;
                }
                else
                {
                    serviceVariable.Variables.Add(new Variable(pi.Name, val, VariableType.Current));
                }
            }
        }

        /// <summary>
        /// Завершить прием разрешенных ранее средств
        /// </summary>
        /// <param name="force">
        /// Для закрытия платежа в ручном режиме (СД на 8.4)
        /// </param>
        /// <param name="ncp">
        /// No check print on error.
        /// </param>
        public bool CompleteReceive(bool force = false, bool ncp = false)
        {
            // Throws unless a payment is being received or cash has already been paid.
            if (!CouldBeClosed())
                throw new Exception("Модуль не готов к завершению принятия платежа");

            // If the current error type is in NotClosePaymentErrors, the close runs as PsError
            // with force set, so it goes ahead whatever the validator state. Otherwise it runs as
            // PsOK with the caller's force. The result is CompleteReceiveInternal's return value.
            bool noClose = NotClosePaymentErrors.Contains(this.ErrorType);
            return CompleteReceiveInternal(noClose ? PaymentStatus.PsError : PaymentStatus.PsOK,
                force: force || noClose);
        }

        /// <summary>
        /// True if a payment is being received or cash has already been paid
        /// </summary>
        public bool CouldBeClosed()
        {
            // The PaidCash check keeps a payment closable after the state has left
            // ReceivingPayment, for example after PauseReceive, as long as money has been taken.
            return _state == PrState.ReceivingPayment ||
                   ClientServiceContext.ClientServiceManager.PaidCash > 0;
        }

        /// <summary>
        /// Если в течение тайм-аута Платеж не закрыт, то сообщаем о потенциальной проблеме с валидатором или еще чем - то
        /// </summary>
        private void CheckAndReportValidatorIssue()
        {
            // Nothing is reported while _payBegin is null, which it is after every completed
            // close. With a 5-minute timeout and a pay that began 6 minutes ago, the close-error
            // event is logged.
            if (_payBegin.HasValue)
            {
                if (_payBegin.Value.Add(_payBeginTimeOut) < DateTime.Now)
                {
                    EventManager.AddToEventLog(EventSource.USTC, EventCode.UC_PAYMENTS_CLOSE_ERROR);
                }
            }
        }

        /// <summary>
        /// Закрыть прием средств
        /// </summary>
        /// <param name="status">Код статуса платежа</param>
        private void ShowMessageBoxAndCompleteReceiveInternal(PaymentStatus status, bool force = false, int retryCounter = 0)
        {
            // WaitOne(0) tests the event without blocking. If it is unset, a close is already
            // under way and this request is dropped. Reset then marks this close as under way
            // until the background work sets the event again.
            if (!_completeReceiveEvent.WaitOne(0))
            {
                Logger.Warn("Модуль вже в процесі закриття платежу.");
                return;
            }

            _completeReceiveEvent.Reset();

            var message = -1;
            var faulted = true;
            var seconds = 10;

            // The validator state chooses the path. CassetteFullFlag shows message 2553 and closes
            // only from the box's OK action. JamFlag and FailureFlag hand off to
            // WaitJamAndClosePayment and show message 2554 for 15 s without waiting for OK.
            switch (Validator.CurrentState)
            {
                case ValidatorState.CassetteFullFlag:
                    message = 2553;
                    break;
                case ValidatorState.JamFlag:
                case ValidatorState.FailureFlag:
                    message = 2554;
                    seconds = 15;
                    WaitJamAndClosePayment(status, force, retryCounter);
                    UIManager.ShowInfoMessageBox(message, seconds, isErrorMessage: faulted);
                    return;
            }

            // A positive message here can only come from the cassette-full case. Any other state
            // shows the validation window and starts the close at once.
            if (message > 0)
            {
                Logger.Info("ShowInfoMessageBox");
                UIManager.ShowInfoMessageBox(message, seconds, isErrorMessage: faulted,
                    okAction: () =>
                    {
                        UIManager.ShowValidationWindow();
                        CompleteReceiveInternalInBackgroundThread(status, force, retryCounter);
                    });
            }
            else
            {
                UIManager.ShowValidationWindow();
                CompleteReceiveInternalInBackgroundThread(status, force, retryCounter);
            }

        }

        /// <summary>
        /// Marks the validator busy, starts a 60-second UI timer, and then polls on a background
        /// thread once a second for up to JammDelay seconds. If the jam or failure state clears, it
        /// shows 2555, restarts the timer, reports idle and returns without closing. Otherwise it
        /// closes once the deadline passes.
        /// </summary>
        private void WaitJamAndClosePayment(PaymentStatus status, bool force = false, int retryCounter = 0)
        {
            OnValidatorBusy();
            UIManager.StartTimer(60);

            Logger.Info("Запуск потоку на очікування усунення зажовки...");
            Run.OnBackgroundThread(() =>
            {
                try
                {
                    DateTime dt = DateTime.Now + TimeSpan.FromSeconds(Settings.ValidatorSettings.JammDelay);

                    // The caller has just reset the event, so WaitOne(1000) works as a one-second
                    // pause. If another thread sets the event, the loop ends early and the close
                    // runs at once.
                    while ((dt >= DateTime.Now) && !_completeReceiveEvent.WaitOne(1000))
                    {
                        if ((Validator.CurrentState != ValidatorState.JamFlag)
                            && (Validator.CurrentState != ValidatorState.FailureFlag))
                        {
                            UIManager.ShowInfoMessageBox(2555, 10);
                            UIManager.StartTimer(60);
                            OnValidatorIdle();
                            return;
                        }
                    }
                    CompleteReceiveInternal(status, force, retryCounter);
                }
                finally
                {
                    // The event is set again on both exits, including the early return when the
                    // jam clears, so later close requests are accepted.
                    _completeReceiveEvent?.Set();
                }

            }, 2, ThreadPriority.Highest);
        }


        /// <summary>
        /// Runs the close on a background thread and sets _completeReceiveEvent in finally, so the
        /// gate reopens even if the close throws.
        /// </summary>
        private void CompleteReceiveInternalInBackgroundThread(PaymentStatus status, bool force = false, int retryCounter = 0)
        {
            Logger.Info("Запуск потока...");
            Run.OnBackgroundThread(() =>
            {
                try
                {
                    CompleteReceiveInternal(status, force, retryCounter);
                }
                finally
                {
                    _completeReceiveEvent?.Set();
                }

            }, 2, ThreadPriority.Highest);
        }

        /// <summary>
        /// Closes every open payment and returns true if the last delivery attempted succeeded. It
        /// returns false when it is not ready, when a retry has been scheduled, or when any service
        /// has a TimeOffset.
        /// </summary>
        private bool CompleteReceiveInternal(PaymentStatus status, bool force = false, int retryCounter = 0)
        {
            // CompleteReceiveLocker serializes closes from all entry points, including the delayed
            // retries this method schedules for itself.
            lock (CompleteReceiveLocker)
            {
                // A service with PayId 0 is taken to mean the payments are already closed.
                // Otherwise each statistic id is counted once and then cleared, so a retried close
                // does not count the same payments again. The rest of the method runs in both
                // cases.
                if (ClientServiceManager.ClientServices.Any(cs => cs.PayId == 0))
                {
                    Logger.InfoFormat("Платежи уже закрыты. Дальнейшие действия не нужны.");
                }
                else
                {
                    // Increase device statistic for the current terminal
                    this.StatisticAccounter.IncreaseNumberOfPayments(
                        ClientServiceManager.ClientServices
                            .Where(x => x.SeviceStatisticId != null)
                            .Select(x => x.SeviceStatisticId.Value)
                            .ToList());
                    ClientServiceManager.ClientServices.Foreach(x => x.SeviceStatisticId = null);
                }

                var result = false;

                Logger.DebugFormat("Закрытие платежа (PaymentStatus={0}, force={1})", status, force);

                var readyToClose = true;

                var readyStates = new[]
                {
                    ValidatorState.Idling,
                    ValidatorState.Disabled,
                    ValidatorState.BillReturned
                };

                // Coin intake stops first, so no coin can arrive while the payment is being
                // closed.
                CoinAcceptorManager.Device.DisableReceive();

                // The validator is disabled only if the InternalError flag is not set. With that
                // flag set, readyToClose is false, and the close goes ahead only if it is forced.
                if ((_errorType & PR_ERROR_TYPE.InternalError) == 0)
                {
                    try
                    {
                        Validator.Disable();
                    }
                    catch (ValidatorException ve)
                    {
                        Logger.ErrorFormat("{0}. Статус: {1}", ve.Message, ve.ValidatorStatusCode);
                    }
                }
                else
                {
                    readyToClose = false;
                }

                // Closing needs the validator to be Idling, Disabled or BillReturned. The
                // exception is a Cashflow validator with BNF, during InWaitClosePayments, in one
                // of CashFlowBNFAllowedCloseStates.
                if (!readyStates.Contains(Validator.CurrentState))
                {
                    if (InWaitClosePayments && Validator.ValidatorType == Validators.Cashflow && Validator.HasBNF
                        && (CashFlowBNFAllowedCloseStates.Contains(Validator.CurrentState) || readyStates.Contains(Validator.CurrentState)))
                    {
                        Logger.Info($"Дозволяємо закрити платіж на статусi {Validator.CurrentState} так як " +
                                                $"InWaitClosePayments && Validator.CashFlow && Validator.HasBNF");
                    }
                    else
                    {
                        readyToClose = false;
                    }
                }

                // An unset billStackingAllowEvent means a bill is still being stacked. The close
                // waits up to 30 s for it, and a timeout makes the module not ready.
                if (!billStackingAllowEvent.WaitOne(0))
                {
                    Logger.DebugFormat($"bse wait...");

                    if (!billStackingAllowEvent.WaitOne(TimeSpan.FromSeconds(30)))
                    {
                        readyToClose = false;

                        Logger.DebugFormat($"bse wait completed with error.");
                    }
                    else
                    {
                        Logger.DebugFormat($"bse wait completed");
                    }
                }

                // force overrides every readiness check above. The device disabling and the wait
                // of up to 30 s still happen first.
                if (force)
                {
                    readyToClose = true;
                }

                // Each retry runs 1 s later on a new background thread with the counter raised by
                // one, and this call returns false. Counters 0, 1 and 2 reschedule, so after the
                // first call and three retries a call with counter 3 falls through to the error
                // report below.
                if (readyToClose == false && retryCounter < 3)
                {
                    Logger.InfoFormat($"Модуль не готов к закрытию платежей, повторная опытка через {TimeSpan.FromSeconds(1)}");

                    Run.OnBackgroundThread(() => CompleteReceiveInternal(status, force, ++retryCounter), TimeSpan.FromSeconds(1), TaskCreationOptions.LongRunning, ThreadPriority.Highest);

                    return false;
                }

                if (readyToClose)
                {
                    var hasPayments = false;

                    try
                    {
                        // Validation blocks EnableReceive while payments are being closed.
                        // CheckPaymentsAmount gets a copy of the service list.
                        SetState(PrState.Validation);

                        CheckPaymentsAmount(ClientServiceManager.ClientServices.ToArray());

                        foreach (var clientService in ClientServiceManager.ClientServices)
                        {
                            // Services with PayId 0 are skipped. Each open one gets an optional
                            // signature parameter and a close time, is closed and delivered, and
                            // on success is marked sent before any undelivered payments are pushed
                            // out. result ends up holding the last delivery's outcome.
                            if (clientService.PayId != 0)
                            {
                                //Сохраним цифровую подпись
                                if (!string.IsNullOrEmpty(DigitalSignature))
                                {
                                    PaymentContextManager.InsertPaymentParam(clientService.PayId, "DigitalSignature",
                                        DigitalSignature);
                                }

                                hasPayments = true;
                                SetPayCloseTime(clientService);
                                PaymentContextManager.ClosePayment(clientService.PayId, clientService.StatusCodeId, clientService.PayDesc,
                                    clientService.PayCloseTime, null, clientService);
                                result = DeliverCurrentPayment(clientService);
                                if (result)
                                {
                                    PaymentContextManager.MarkPaymentAsSent(clientService.PayId);
                                    _paymentsSender.DeliverUndeliveredPayments();
                                }

                                if (clientService == CurrentItem || clientService.PayId == _parentPayId)
                                {
                                    Logger.InfoFormat("Платеж #{0} закрыт со статусом {1}", clientService.PayId, status);
                                }
                            }
                        }

                        // Any service with a TimeOffset turns the return value to false, even when
                        // delivery succeeded.
                        if (ClientServiceManager.ClientServices.Any(x => x.TimeOffset != null))
                        {
                            result = false;
                        }

                        if (status == PaymentStatus.PsError)
                        {
                            // On PsError, receipts are printed for the payments that
                            // LoadPaymentsForCheck returns.
                            PrintChecksInternal(LoadPaymentsForCheck().Select(p => p.Receipt).ToList());
                        }

                        //Если ошибка случилась после попытки приема купюры, но до регистрации платежа
                        if (!hasPayments && status == PaymentStatus.PsOK)
                        {
                            status = PaymentStatus.PsCancel;
                        }
                    }
                    finally
                    {
                        // This block runs even if the close threw, in which case the exception
                        // still propagates after the state is set. PsOK and PsCancel return the
                        // module to HasService. PsError sets Error and, when an error type is
                        // recorded, disables the validator and then either requests finalization
                        // of the closed payments or raises the state error.
                        _payBegin = null;
                        _parentPayId = null;

                        switch (status)
                        {
                            case PaymentStatus.PsOK:
                                SetState(PrState.HasService);
                                OnPaymentOkClosed();
                                break;
                            case PaymentStatus.PsCancel:
                                SetState(PrState.HasService);
                                OnPaymentCancelClosed();
                                break;
                            case PaymentStatus.PsError:
                                SetState(PrState.Error);
                                if (_errorType != PR_ERROR_TYPE.None)
                                {
                                    try
                                    {
                                        Validator.Disable();
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.Info(ex.Message, ex);
                                    }

                                    if (hasPayments)
                                    {
                                        OnNeedFinalizePayments?.Invoke(this, null);
                                        LastErrorType = _errorType;
                                        SetErrorType(_errorType, true);
                                    }
                                    else
                                    {
                                        OnStateError();
                                    }

                                }
                                break;
                        }
                    }

                    return result;
                }

                // Reached only when the module is not ready and no retry is left. It reports a
                // close timeout if one has passed, logs the error type and validator state, marks
                // the validator busy and returns false.
                CheckAndReportValidatorIssue();

                Logger.Info("Платеж не может быть закрыт в данный момент. Ошибка Валидатора.");
                Logger.InfoFormat("errorType = {0}, validator = {1}", _errorType, Validator.CurrentState);
                OnValidatorBusy();

                return result;
            }
        }

    }
}
