/*
 * Settles and reports payments for the bill-accepting terminal module, and tracks its error flags,
 * states, check printing, bill holding and payouts. Cash is credited to a client service by
 * ProcessMoneyInput and checked by CheckPaymentsAmount, which can give the service an error status
 * code. DeliverCurrentPayment then copies the status onto a queued item and sends it through the
 * cash or the non-cash sender. Device error bits roll up into the module error bits, and
 * SetErrorType(PR_ERROR_TYPE) uses the result to move between idling and error, or to close open
 * payments during payout. When the validator is busy, that close can wait for its Idling or
 * Disabled event. Payout methods call the validator directly, some of them through Polly retry
 * policies, and the private On* methods raise the public events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Garvifen.BusinessObjects.Payments;
using Garvifen.BusinessObjects.PR;
using Garvifen.TerminalServer.PaymentsService;
using Interfaces;
using Interfaces.ClientService;
using Interfaces.Event;
using Interfaces.Exceptions;
using Interfaces.Modules;
using Interfaces.PaymentReceiver;
using Interfaces.PaymentReceiver.Event;
using Utilities;
using Interfaces.CashValidator.Enums;
using Interfaces.CashValidator;
using Interfaces.Printers;
using Interfaces.DB;
using PaymentsSender;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Collections.Concurrent;
using Polly;
using StatusCode = Garvifen.BusinessObjects.StatusCodes;

namespace Garvifen.Terminal.Modules
{
    internal partial class PaymentsReceiver : IPaymentsReceiver, INotifyPropertyChanged, IInitializable
    {
        /// <summary>
        /// Credits at most MaxPossibleCash of the inserted amount to the service and returns the
        /// rest as change. For example, with MaxPossibleCash 50 and trifleMoney 80, it adds 50 to
        /// TotalCashSum and returns 30. The service object is mutated in place, including IsPaid,
        /// which is recomputed on every call rather than only set to true.
        /// </summary>
        private static decimal ProcessMoneyInput(IClientService service, decimal trifleMoney)
        {
            var totalLeft = Math.Min(service.MaxPossibleCash, trifleMoney);
            var change = trifleMoney - totalLeft;
            service.TotalCashSum += totalLeft;
            // Paid means TotalPaySum has reached PayMin (a null PayMin counts as 0), and either
            // the user entered no amount or the cash total has reached UserMoneyCash.
            if (service.TotalPaySum >= (service.Service.Service.PayMin ?? 0) &&
                (service.UserMoneyInput == null || service.TotalCashSum >= service.UserMoneyCash))
                service.IsPaid = true;
            else
                service.IsPaid = false;

            // If nothing could be credited and the service is still unpaid, it is forced to IsPaid
            // = true. OperatorInvaluabilityException and a PayDesc holding the four amounts record
            // why the payment closed this way.
            if (totalLeft == 0 && !service.IsPaid)
            {
                Logger.ErrorFormat(
                    "Платеж №{0}, MaxPossibleCash = {1}, UserMoneyInput={2}, TotalCashSum = {3}, PayMin = {4} не удалось расчитать необходимую сумму средств для успешной оплаты. Помечаем платеж как оплачен...",
                    service.PayId, service.MaxPossibleCash, service.UserMoneyInput, service.TotalCashSum, service.Service.Service.PayMin);

                service.StatusCodeId = (int)StatusCode.OperatorInvaluabilityException;
                service.PayDesc = $"MaxPossibleCash = {service.MaxPossibleCash}, UserMoneyInput={service.UserMoneyInput}, TotalCashSum = {service.TotalCashSum}, PayMin = {service.Service.Service.PayMin} не удалось расчитать необходимую сумму средств для успешной оплаты.";
                service.IsPaid = true;
            }

            // Change is zero whenever trifleMoney fits within MaxPossibleCash.
            return change;
        }
        
        /// <summary>
        /// Returns false without sending when TimeOffset is set, when the sender has no pending
        /// item for PayId, or when any exception occurs, which is logged. Otherwise it returns the
        /// result of SendItem. The PaymentsService connection is disposed after the send whatever
        /// its outcome.
        /// </summary>
        public bool DeliverCurrentPayment(IClientService variable) //не private для реализации на стадии добавления карт
        {
            try
            {
                if (variable.TimeOffset != null)
                    return false;

                using (var service = ConnectionManager.PaymentsService)
                {
                    // The non-cash sender is used only when neither PaymentMethodType nor
                    // PaymentMethod carries the cash id. If either one is cash, the payment goes
                    // to _cpSender. The cast gives both branches of the conditional a common
                    // interface type.
                    var sender = variable.PaymentMethodType != PaymentMethodTypes.Cash.GetId() && variable.PaymentMethod != PaymentMethod.Cash.GetId()
                        ? (IConcreteSender<Payment, long>)_ncpSender
                        : _cpSender;

                    var item = sender.GetItemToSend(variable.PayId);
                    if (item == null)
                        return false;

                    // The service's status, close time and description overwrite the queued item's
                    // values right before the send.
                    item.StatusCodeId = variable.StatusCodeId;
                    // A service with no PayCloseTime is closed at the current UTC time.
                    item.TimeClosed = variable.PayCloseTime ?? DateTime.UtcNow;
                    item.PayDesc = variable.PayDesc;

                    return sender.SendItem(item, service);
                }
            }
            catch (Exception e)
            {
                Logger.Error(e.Message, e);
                return false;
            }
        }

        /// <summary>
        /// Attempts delivery for every client service in turn and ignores each boolean result.
        /// Failures are only logged inside DeliverCurrentPayment, so the closing success message is
        /// written even if some deliveries failed.
        /// </summary>
        public void DeliverPayments()
        {
            var clientServices = ClientServiceManager.ClientServices;
            Logger.InfoFormat("Delivery сервісів...");
            foreach (var cs in clientServices)
            {
                DeliverCurrentPayment(cs);
            }
            Logger.InfoFormat("Delivery сервісів успішне.");
        }

        /// <summary>
        /// Проверяет, были ли внесены достаточные денежные средства пользователем для отправки платежа.
        /// </summary>
        /// <param name="clientServices">Платежи (поставщики услуг)</param>
        public void CheckPaymentsAmount(params IClientService[] clientServices)
        {
            foreach (var service in clientServices)
            {
                // The old status is saved because StatusCodeId is cleared for every service,
                // including the ones skipped below. A skipped service therefore ends with a null
                // status, and the saved value feeds GetErrorStatusCode.
                var prevStatus = service.StatusCodeId;
                service.StatusCodeId = null;

                // Paid services, services with PayId 0, and services that allow or already have a
                // partial payment are not checked for amount.
                if (service.IsPaid || service.PayId == 0 || service.Service.Service.AllowPartialPay || service.IsPartialPaid)
                {
                    continue;
                }

                if (service.IsFixedPrice)
                {
                    Logger.Error($"На платеж #{service.PayId} с фиксированной стоимостью было внесено: {service.TotalPaySum:n2} грн. " +
                                $"а необходимо: {service.UserMoneyInput ?? 0:n2} грн. " +
                                $"IsPaid = {service.IsPaid}. StatusCode = {service.StatusCodeId}.");
                    // The status is assigned before PayDesc is built, so the description contains
                    // the new code. The log line above was written while the status was still
                    // null.
                    service.StatusCodeId = GetErrorStatusCode(prevStatus, service.IsPaid);
                    service.PayDesc = $"Платеж закрыт с ошибкой, так как он с фиксированной стоимостью и было внесено {service.TotalPaySum:n2} грн. " +
                                        $"необходимо было внести: {service.UserMoneyInput ?? 0:n2} грн. " +
                                        $"IsPaid = {service.IsPaid}. StatusCode = {service.StatusCodeId}.";
                }
                else if (service.TotalPaySum < service.Service.Service.PayMin && service.Service.Service.PayMin != null)
                {
                    Logger.Error($"На платеж #{service.PayId} было внесено {service.TotalPaySum:n2} грн. " +
                                $"минимальная сумма пополнения: {service.Service.Service.PayMin ?? 0:n2} грн." +
                                $" IsPaid = {service.IsPaid}. StatusCode = {service.StatusCodeId}.");
                    service.StatusCodeId = GetErrorStatusCode(prevStatus, service.IsPaid);
                    service.PayDesc = $"Платеж закрыт с ошибкой, так как было внесено {service.TotalPaySum:n2} грн. " +
                                    $"минимальная сумма пополнения: {service.Service.Service.PayMin ?? 0:n2} грн." +
                                    $" IsPaid = {service.IsPaid}. StatusCode = {service.StatusCodeId}.";
                }
            }
        }

        /// <summary>
        /// Chooses the error status for an underpaid service. Without an NCP context or NCPId it is
        /// always OperatorInvaluabilityException. With an NCPId, a previous Refund is kept when the
        /// payment is unpaid, and any other case gets CompleteError. Example: previous Refund,
        /// isPaid false and NCPId set give Refund; previous null gives CompleteError.
        /// </summary>
        private int GetErrorStatusCode(int? previousStatus, bool isPaid)
        {
            return ClientServiceContext.NCPContext == null || ClientServiceContext.NCPContext.NCPId == null ? 
                (int)StatusCode.OperatorInvaluabilityException : 
                previousStatus == (int)StatusCode.Refund && !isPaid ? 
                    previousStatus.Value : (int)StatusCode.CompleteError;
        }

        /// <summary>
        /// Возвращает все переменные к значениям по умолчанию и отключает купюроприемник (если включен).
        /// </summary>
        public void ClearAllImportantVars()
        {
            // Resets the per-payment fields first, then disables the validator while holding
            // EnableReciveLocker. Errors are logged, not thrown, and the lock is released in
            // finally.
            try
            {
                _payBegin = null;
                _parentPayId = null;
                CurrentDenomination = null;

                //Оттключаем прием после оплаты последней услуги
                EnableReciveLocker.Enter();
                // With no validator present, only the fields are reset.
                Validator?.Disable();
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
        /// Печатает чеки из последовательности (используется при закрытии платежа)
        /// </summary>
        /// <param name="checks">Коллекция чеков</param>
        private void PrintChecksInternal(ICollection<string> checks)
        {
            // Prints the checks in collection order and ignores each result. An empty string, or a
            // printer still marked busy, makes PrintCheck skip that check.
            foreach (var check in checks)
            { 
                PrintCheck(check);
            }
        }

        /// <summary>
        /// Печатает указанную строку на принтере с отловом кода ошибки. Используется для печати чека в терминале.
        /// </summary>
        /// <param name="check">Строка для печати</param>
        /// <param name="fullCut">Полный срез?</param>
        /// <returns>Результат печати</returns>
        public bool PrintCheck(string check, bool fullCut = true)
        {
            // PrinterIsBusy acts as a flag, not a lock: while one print is running, later calls
            // return false at once instead of waiting.
            if (string.IsNullOrEmpty(check) || PrinterIsBusy) { return false; }

            PrinterIsBusy = true;

            var printEngine = DependencyManager.Resolve<ICheckPrint>();
            // If the resolved print engine is null, the null-conditional call does nothing, and
            // the empty action completes, so it counts as printed.
            var printed = HandlePrintErrors(() =>
                printEngine?.PrintCheck(Printers, check, new StringDictionary(), fullCut));

            // A failed print raises the module's printer error flag, which can change the module
            // state through SetErrorType, and records a printer error in the event log.
            if (!printed)
            {
                SetErrorType(PR_ERROR_TYPE.PR_ERR_PRINTER, true);
                EventManager.AddToEventLog(EventSource.TerminalMoneyAcceptor, EventCode.ERROR_PRINTER);
            }

            // HandlePrintErrors catches every exception, so this flag is cleared after each
            // attempt that got this far.
            PrinterIsBusy = false;

            return printed;
        }

        /// <summary>
        /// Runs the print action on a background task and returns true only if it finishes within
        /// one minute. A timeout returns false, and the code does not stop the task. Exceptions
        /// from Wait arrive wrapped in AggregateException, and the loop logs the whole
        /// InnerException chain. PrinterException entries also log their status code. The
        /// completion message is logged on every path.
        /// </summary>
        private static bool HandlePrintErrors(Action printAction)
        {
            try
            {
                // 1 минута достаточно для печати чека
                if (printAction.OnBackgroundTask().Wait(TimeSpan.FromMinutes(1)))
                    return true;
            }
            catch (AggregateException exp)
            {
                Exception ex = exp;
                // The loop starts with the AggregateException itself and then walks down to each
                // inner exception until the chain ends.
                do
                {
                    PrinterException pe = ex as PrinterException;
                    if (pe != null)
                    {
                        Logger.Error($"{pe.Message}. Статус: {pe.StatusCode}");
                    }
                    Logger.Error(ex.Message, ex);
                    ex = ex.InnerException;
                } while (ex != null);
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
            }
            finally
            {
                Logger.Info("Печать чеков завершена");
            }
            return false;
        }

        /// <summary>
        /// Устанавливает или снимает флаг состояния модуля
        /// </summary>
        /// <param name="setErrorType">Тип состояния модуля</param>
        /// <param name="set">Установить</param>
        public void SetErrorType(PR_DEVICE_ERROR_TYPE setErrorType, bool set)
        {
            // Sets or clears one device bit and then recomputes PR_ERR_DEVICE on the module flags.
            // Example: setting PRD_ERR_GENERAL_JAM sets PR_ERR_DEVICE. If the jam is later cleared
            // while the cassette is still absent, PR_ERR_DEVICE stays set. Each call re-runs the
            // module overload, so the state-transition logic below runs even when nothing changed.
            Logger.DebugFormat("SetErrorType called: {0} ({1})", setErrorType, set);
            if (set)
            {
                _deviceErrorType |= setErrorType;
            }
            else
            {
                _deviceErrorType &= ~setErrorType;
            }

            // PR_ERR_DEVICE is set when any of cassette absent, offline or jam is present, alone
            // or together with other flags. It is cleared when none of them is present.
            SetErrorType(PR_ERROR_TYPE.PR_ERR_DEVICE, (_deviceErrorType & (PR_DEVICE_ERROR_TYPE.PRD_ERR_CASSETE_ABSENT | PR_DEVICE_ERROR_TYPE.PRD_ERR_DEVICE_OFFLINE | PR_DEVICE_ERROR_TYPE.PRD_ERR_GENERAL_JAM)) != 0);
            // Logs the module flags after the roll-up, not the device flags.
            Logger.InfoFormat("Тип ошибки модуля: {0}", _errorType);
        }

        /// <summary>
        /// Only queues the change. Nothing takes effect until ApplayErrorTypesAfterDefaultPage
        /// replays the queue.
        /// </summary>
        public void SetErrorTypeAfterDefaultPage(PR_DEVICE_ERROR_TYPE setErrorType, bool set)
        {
            Logger.DebugFormat("SetErrorTypeAfterDefaultPage called: {0} ({1})", setErrorType, set);
            ErrorTypesAfterDefaultPage.Add(new KeyValuePair<PR_DEVICE_ERROR_TYPE, bool>(setErrorType, set));
        }

        /// <summary>
        /// Replays each queued device flag change through SetErrorType in enumeration order. Each
        /// item has its own try/catch, so one failure does not stop the rest. The queue is cleared
        /// in finally, even after an error, so every entry is applied at most once.
        /// </summary>
        public void ApplayErrorTypesAfterDefaultPage()
        {
            try
            {
                if (ErrorTypesAfterDefaultPage.Any())
                {
                    Logger.Info("Встановлення помилок після завантаження DefaultPage");
                    foreach (var item in ErrorTypesAfterDefaultPage)
                    {
                        try
                        {
                            Logger.Info($"{item.Key} ({item.Value})");
                            SetErrorType(item.Key, item.Value);
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(ex);
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Logger.Error(ex);
            }
            finally
            {
                ErrorTypesAfterDefaultPage.Clear();
            }
        }

        /// <summary>
        /// Устанавливает или снимает флаг состояния модуля
        /// </summary>
        /// <param name="setErrorType">Тип состояния модуля</param>
        /// <param name="set">Установить</param>
        /// <param name="needToUpdateLastErrorType"> Сохранить ошибку </param>
        public void SetErrorType(PR_ERROR_TYPE setErrorType, bool set, bool needToUpdateLastErrorType = true)
        {
            Logger.DebugFormat("SetErrorType called: {0} ({1})", setErrorType, set);
            // The previous flags are kept to detect whether PR_ERR_NO_AVAILABLE_SERVICE was newly
            // set by this call.
            var oldErrorType = _errorType;

            if (set)
            {
                _errorType |= setErrorType;
            }
            else
            {
                // When clearing, the same bit is also removed from LastErrorType if it has a value
                // and needToUpdateLastErrorType is true.
                _errorType &= ~setErrorType;
                //Если сбрасываемая ошибка есть в LastErrorType и надо внести изменения в HasErrorFlag
                if (LastErrorType.HasValue && needToUpdateLastErrorType)
                    LastErrorType &= ~setErrorType;
            }

            Logger.InfoFormat("Тип ошибки модуля: {0}", _errorType);

            // The module counts as healthy with no flags, with only the printer flag while working
            // without a printer is allowed, or with the no-available-service flag while a payment
            // method other than Sim remains. The last condition tests one bit, so other flags may
            // be set alongside it.
            if (_errorType == PR_ERROR_TYPE.PR_ERR_NONE ||
                (Settings.PrintersSettings.WorkWithoutPrinter && _errorType == PR_ERROR_TYPE.PR_ERR_PRINTER) ||
                (_errorType.HasErrorFlag(PR_ERROR_TYPE.PR_ERR_NO_AVAILABLE_SERVICE)
                && _serviceManager.ContainsPaymentMethodsExcept(PaymentMethod.Sim.GetId())))
            {
                // Only the error state is moved to idling. Other states, such as payout, are left
                // as they are.
                if (_state == PrState.PrError)
                    SetState(PrState.PrIdling);

                // While the service menu is active, no idle event or payment closing happens here.
                if (_serviceMenuActive)
                {
                    return;
                }

                // Payments are closed only on the transition into no-available-service during
                // payout. The bit was clear before this call, and it is the flag being set now.
                if ((oldErrorType & PR_ERROR_TYPE.PR_ERR_NO_AVAILABLE_SERVICE) == PR_ERROR_TYPE.PR_ERR_NONE
                    && setErrorType == PR_ERROR_TYPE.PR_ERR_NO_AVAILABLE_SERVICE
                    && _state == PrState.PrPayout)
                {
                    Logger.Info("Платежі буде закрито через повну касету.");
                    ShowMessageBoxAndCompleteReceiveInternal(PaymentStatus.PsError, true);
                    return;
                }

                // A held bill suppresses the idle event even though the module is healthy.
                if (_errorType.HasErrorFlag(PR_ERROR_TYPE.PR_ERR_HOLD_BILL))
                    return;

                OnStateIdle();
            }
            else
            {
                // An error during payout closes the payments instead of switching to the error
                // state, unless it is listed in NotClosePaymentErrors.
                if (_state == PrState.PrPayout)
                {
                    if (NotClosePaymentErrors.Contains(setErrorType))
                    {
                        return;
                    }
                    // While the validator is busy, closing is deferred: _needClosePayments is set
                    // and ValidatorClosePayments is subscribed to both Idling and Disabled.
                    if (Validator?.IsBusy ?? false)
                    {
                        _needClosePayments = true;
                        Validator.Idling += ValidatorClosePayments;
                        Validator.Disabled += ValidatorClosePayments;
                        Logger.Warn($"Платіж не може бути закритий в даний момент, валідатор зайнятий CurrentState:{Validator.CurrentState}.\nПлатіж буде закритий коли валідатор буде в статусі не зайнятий.");
                        // Busy is checked again after subscribing. If the validator became free in
                        // between, the payments are closed right away instead of waiting for an
                        // event that may already have fired.
                        if (Validator?.IsBusy ?? false)
                        {
                            return;
                        }
                        ValidatorClosePayments(null, null);
                        return;
                    }

                    Logger.Info("Платеж будет закрыт");
                    ShowMessageBoxAndCompleteReceiveInternal(PaymentStatus.PsError, true);
                    return;
                }

                // Outside payout, a printer error on its own never moves the module into the error
                // state.
                if (setErrorType == PR_ERROR_TYPE.PR_ERR_PRINTER)
                    return;

                // SetState may ignore this request if the current state is floating. StateError is
                // raised only outside the service menu.
                SetState(PrState.PrError);
                if (!_serviceMenuActive) OnStateError();
            }
        }

        /// <summary>
        /// Shared handler for Idling, Disabled and the direct call with null arguments. It
        /// unsubscribes from both events in finally, so each deferral closes payments at most once
        /// through events.
        /// </summary>
        private void ValidatorClosePayments(object sender, EventArgs e)
        {
            try
            {
                ClosePaymentsIfNeeded();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            finally
            {
                Validator.Idling -= ValidatorClosePayments;
                Validator.Disabled -= ValidatorClosePayments;
            }
        }

        /// <summary>
        /// Double-checked flag: the outer check skips the lock in the common case. The check inside
        /// _closePaymentLocker makes sure only one concurrent caller closes the payments and resets
        /// the flag.
        /// </summary>
        private void ClosePaymentsIfNeeded()
        {
            if (!_needClosePayments)
                return;
            lock (_closePaymentLocker)
            {
                if (!_needClosePayments)
                    return;
                _needClosePayments = false;
                Logger.Info("Палтежі буде закрито.");
                ShowMessageBoxAndCompleteReceiveInternal(PaymentStatus.PsError, true);
            }
        }

        /// <summary>
        /// Returns at once. The hold loop runs on a thread-pool thread.
        /// </summary>
        public void HoldBill(int seconds)
        {
            ThreadPool.QueueUserWorkItem(
                w =>
                {
                    HoldBillInternal(seconds);
                }
                );
        }

        /// <summary>
        /// _holdBillEvent is signaled while no hold is running, and WaitOne(0) tests it without
        /// blocking. The deadline is written before that test, so a second call extends a running
        /// hold instead of starting another. Example: seconds = 30 gives a deadline 20 s away.
        /// HoldBill is sent at about 0, 8 and 16 s, and the loop stops at the 24 s check. Any value
        /// of 10 or less sends one HoldBill.
        /// </summary>
        private void HoldBillInternal(int seconds)
        {
            _billReturnTime = DateTime.Now.AddSeconds(Math.Max(seconds - 10, 0));
            if (!_holdBillEvent.WaitOne(0))
                return; //уже идет выдача купюры пользователю
            try
            {
                // Reset marks a hold as running. Other code can end it early by setting the event,
                // which the checks below see within 8 seconds.
                _holdBillEvent.Reset();
                do
                {
                    if (_holdBillEvent.WaitOne(0))
                        break;
                    Validator.HoldBill();
                } while (!_holdBillEvent.WaitOne(8000) && _billReturnTime > DateTime.Now);
                // The deadline is cleared only after a normal exit. On an exception, only the
                // event is set again in finally.
                _billReturnTime = DateTime.MinValue;
            }
            catch (Exception e)
            {
                Logger.Error(e.Message, e);
            }
            finally
            {
                _holdBillEvent.Set();
            }
        }

        /// <summary>
        /// A deadline of Int32.MaxValue seconds is about 68 years, so in practice the loop ends
        /// only when _holdBillEvent is set elsewhere or the validator throws.
        /// </summary>
        public void HoldBillInfinite()
        {
            ThreadPool.QueueUserWorkItem(
                w =>
                {
                    HoldBillInternal(Int32.MaxValue);
                }
                );
        }

        /// <summary>
        /// Изменяет состояние модуля приема с генерацией соответствующих событий
        /// </summary>
        /// <param name="prState">Состояние</param>
        public void SetState(PrState prState)
        {
            // State changes are dropped while the current state is in FloatingStates and
            // _moveAllBillsFromPayoutToStackerEvent is not signaled. The check does not block.
            // Otherwise StateChanged is raised on every call, even when the state is the same.
            if (FloatingStates.Contains(_state) && !_moveAllBillsFromPayoutToStackerEvent.WaitOne(0))
            {
                return;
            }
            _state = prState;
            Logger.InfoFormat("Состояние модуля: {0}", prState);
            InvokeStateChanged();
        }

        /// <summary>
        /// Payment is allowed only when some cash has been paid, and either the current item is the
        /// last one and fully paid, or it is the only service and is partially paid or allows
        /// partial payment. Example: one partial-pay service with PaidCash 20 qualifies even though
        /// it is unpaid.
        /// </summary>
        private bool IsPaymentAllowed => ((CurrentItem == ClientServiceManager.LastItem && CurrentItem.IsPaid) ||
                                              (ClientServiceManager.ClientServices.Count == 1 &&
                                               (CurrentItem.IsPartialPaid || CurrentItem.AllowPartialPay)))
                                             && ClientServiceManager.PaidCash > 0;

        #region Invokers

        /// <summary>
        /// Each invoker uses a null-conditional Invoke, so raising an event with no subscribers
        /// does nothing.
        /// </summary>
        private void OnStateIdle()
        {
            StateIdle?.Invoke(this, EventArgs.Empty);
        }

        private void OnStateError()
        {
            StateError?.Invoke(this, EventArgs.Empty);
        }

        private void OnServiceUnavailable()
        {
            ServiceUnavailable?.Invoke(this, EventArgs.Empty);
        }

        private void OnPaymentStarted(PaymentInfo payInfo)
        {
            PaymentStarted?.Invoke(this, new PaymentEventArgs(payInfo));
        }

        private void OnPaymentAllowed()
        {
            PaymentAllowed?.Invoke(this, EventArgs.Empty);
        }

        private void OnPaymentProhibited()
        {
            PaymentProhibited?.Invoke(this, EventArgs.Empty);

        }

        private void OnBillAccepted(PaymentInfo payInfo)
        {
            BillAccepted?.Invoke(this, new PaymentEventArgs(payInfo));
        }

        private void OnPaymentOkClosed()
        {
            PaymentOkClosed?.Invoke(this, EventArgs.Empty);
        }

        private void OnPaymentCancelClosed()
        {
            PaymentCancelClosed?.Invoke(this, EventArgs.Empty);
        }

        private void OnValidatorIdle()
        {
            ValidatorIdle?.Invoke(this, EventArgs.Empty);
        }

        private void OnValidatorBusy()
        {
            ValidatorBusy?.Invoke(this, EventArgs.Empty);
        }

        private void OnFirstBillIncorrect(int nominal)
        {
            FirstBillIncorrect?.Invoke(this, new NominalEventArgs(nominal));
        }

        private void OnBillIncorrect(int nominal)
        {
            BillIncorrect?.Invoke(this, new NominalEventArgs(nominal));
        }

        private void OnPaymentAmountExceeded(decimal amount, params IClientService[] services)
        {
            PaymentAmountExceeded?.Invoke(this, new AmountEventArgs(amount, services));
        }

        private void OnInitialized()
        {
            Initialized?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The decimal nominal is cast to int, which drops any fractional part before the event is
        /// raised.
        /// </summary>
        private void OnNoteHeldInBezel(decimal nom)
        {
            NoteHeldInBezel?.Invoke(this, new NominalEventArgs((int)nom));
        }

        /// <summary>
        /// The event carries CurrentItem as it is when the event is raised.
        /// </summary>
        private void OnBillDispensed(decimal amount)
        {
            BillDispensed?.Invoke(this, new PayoutAmountEventArgs(amount, CurrentItem));
        }

        private void OnBillDispensing(decimal amount)
        {
            BillDispensing?.Invoke(this, new PayoutAmountEventArgs(amount, CurrentItem));
        }

        private void OnErrorDuringPayout(decimal sum)
        {
            ErrorDuringPayout?.Invoke(this, new ErrorPayoutEventArgs(sum));
        }

        private void OnNoteStored()
        {
            NoteStored?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// No services are attached to this amount event, so subscribers get a null service list.
        /// </summary>
        private void OnPaymentAmountLess(decimal amount)
        {
            PaymentAmountLess?.Invoke(this, new AmountEventArgs(amount, null));
        }

        private void OnAllPaymentAmountMoreAllMaxPay(decimal amount, params IClientService[] clientServices)
        {
            AllPaymentAmountMoreAllMaxPay?.Invoke(this, new AmountEventArgs(amount, clientServices));
        }

        private void OnNeedAdditionalService()
        {
            NeedAdditionalService?.Invoke(this, EventArgs.Empty);
        }

        private void InvokeStateChanged()
        {
            StateChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Copies the receiver's State into PaymentProcessing. Its signature matches a StateChanged
        /// handler.
        /// </summary>
        private void PaymentsReceiverStateChanged(object sender, EventArgs e)
        {
            PaymentProcessing.PaymentReceiverState = State;
        }

        private void OnCardInserted(Interfaces.CommandResult<Interfaces.CardData> data)
        {
            CardInserted?.Invoke(this, data);
        }

        private void OnCardRemoved()
        {
            CardRemoved?.Invoke(this, EventArgs.Empty);
        }
        #endregion

        private void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the SecureMode property, or a whole-Settings change, writes the secure-mode
            // event. Other property names are ignored.
            if (e.PropertyName == "SecureMode" || e.PropertyName == "Settings")
            {
                InsertSecureModeEvent();
            }
        }

        private void InsertSecureModeEvent()
        {
            // The event code reflects the current SecureMode value, so it records the setting
            // after the change.
            EventManager.AddToEventLog(EventSource.TerminalMain, Settings.ValidatorSettings.SecureMode ? EventCode.SECURE_MODE_IS_ON : EventCode.SECURE_MODE_IS_OFF);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public bool SendPaymentNotification(PaymentNotification paymentNotification)
        {
            try
            {
                // The log line dereferences paymentNotification, so a null argument ends in the
                // NullReferenceException catch and returns false.
                Logger.Info($"Отправка Notification о платеже {paymentNotification.PayId}; MultiService = {ClientServiceContext.IsMultiService}");

                PaymentContextManager.CreatePaymentNotification(paymentNotification);

                return true;
            }
            catch (NullReferenceException e)
            {
                Logger.Error(e.Message, e);
                return false;
            }
        }

        /// <summary>
        /// Выдача платежа
        /// </summary>
        /// <returns>True - успешно выдан false - не виден, ошибка в Соединении</returns>
        public bool PayoutAmount(int sum, bool isTestPayout = true)
        {
            PayoutAmountErrorCode errorCode;
            var result = false;
            try
            {
                // A validator without payout support is refused before EnablePayout or any payout
                // call.
                if (!Validator.IsPayout)
                {
                    Logger.Error("Купюроприймач не підтримує видачу!");
                    return false;
                }
                Validator.EnablePayout();

                Logger.Info($"PayoutAmount: Sum = {sum} UAH. IsTestPayout = {isTestPayout}.");

                // errorCode is assigned here because the out assignment happens inside the lambda,
                // and the check below still needs a value.
                errorCode = PayoutAmountErrorCode.Success;
                // The delays of 0 and 5 seconds allow up to three attempts in total. If all three
                // throw, Polly rethrows the last exception into the catch blocks below. The third
                // argument is !isTestPayout, so the default test payout passes false.
                Policy.Handle<Exception>().WaitAndRetry(new[] { TimeSpan.FromSeconds(0), TimeSpan.FromSeconds(5) }, (exception, timeSpan, retryCount, context) => { Logger.Warn($"Повторна спроба UpdatePayoutAvailableBills #{retryCount} через помилку: {exception.Message}. Затримка: {timeSpan.TotalSeconds} секунд."); }).Execute(() =>
                {
                    result = Validator.PayoutAmount(sum, out errorCode, !isTestPayout, ValidatorCurrency.Uah);
                });

                // Both branches return the validator's result; a non-success code only adds a log
                // line.
                if (errorCode != PayoutAmountErrorCode.Success)
                {
                    Logger.Error($"Видача неможлива {errorCode}.");
                    return result;
                }

                return result;
            }
            catch (ValidatorException e)
            {
                // A ValidatorException, including one rethrown after the retries, triggers
                // validator re-initialization. result is still false on that path.
                Logger.Error(e.Message ?? "", e);
                ValidatorReInitialization();
                return result;
            }
            catch (Exception e)
            {
                Logger.Error(e.Message, e);
                return result;
            }
        }

        /// <summary>
        /// Выдача купюр покупюрно
        /// </summary>
        /// <param name="denominations">Список в виде пары Номинал/Колличество</param>
        /// <returns>True - выдача выполнена успешно, False - не выполнена</returns>
        public bool PayoutByDenomination(Dictionary<int, int> denominations, bool isTestPayout = true)
        {
            // Sends the whole denomination map to the validator in one call, with no retry policy.
            bool result = false;
            try
            {
                if (!Validator.IsPayout)
                {
                    Logger.Error("Купюроприймач не підтримує видачу!");
                    return false;
                }

                Logger.Info($"PayoutAmount: IsTestPayout = {isTestPayout}.");

                // The sum is only logged. Example: {100: 2, 50: 1} gives 250.
                int sum = 0;
                foreach (var pd in denominations)
                {
                    Logger.Error($"{pd.Key} UAH - {pd.Value} шт.");
                    sum += pd.Key * pd.Value;
                }

                Logger.Info($"PayoutAmount: Sum = {sum}.");

                result = Validator.PayoutByDenomination(denominations, out PayoutAmountErrorCode errorCode, !isTestPayout, ValidatorCurrency.Uah);

                if (errorCode != PayoutAmountErrorCode.Success)
                {
                    Logger.Error($"Видача неможлива {errorCode}.");
                    return result;
                }

                return result;
            }
            catch (Exception e)
            {
                Logger.Error(e.Message, e);
                return result;
            }
        }

        /// <summary>
        /// Получает покупюрку из купюроприемника
        /// </summary>
        /// <param name="denominations">математика денег</param>
        /// <returns>общая сумма денег</returns>
        public decimal GetPayoutAvailableBills(out Dictionary<int, int> denominations, bool throwExeption = false)
        {
            //clear dictionaries
            denominations = new Dictionary<int, int>();

            // The out dictionary is set to an empty one first, so it has a value even when the
            // validator call throws. The return value is the sum of nominal times count, for
            // example {200: 3, 500: 1} gives 1100. With throwExeption false, any failure is logged
            // and 0 is returned.
            try
            {
                denominations = Validator.GetAllLevelsNote();

                return denominations.Sum(x => x.Key * x.Value);
            }
            catch (Exception ex)
            {
                Logger.Error("Помилка під час отримання покупюрки!");
                // GetPayoutAvailableBillsWithRetry passes true here so that failures reach its
                // retry policy.
                if (throwExeption == true)
                {
                    throw ex;
                }
                else
                {
                    Logger.Error(ex.Message, ex);
                    return 0m;
                }
            }
        }

        /// <summary>
        /// Отримати загальну + з підтвердження
        /// </summary>
        public bool GetPayoutAvailableBillsWithRetry(out Dictionary<int, int> denominations, out decimal sum)
        {
            // For a validator without payout support it returns false at once, with an empty
            // dictionary and zero sum. Otherwise it reads the bill levels with retry delays of 2,
            // 3 and 5 seconds, up to four attempts. If the policy succeeds, the method returns
            // true. If all four attempts fail, Polly rethrows the last exception out of this
            // method, so false is returned only for the no-payout case.
            decimal result;
            denominations = new Dictionary<int, int>();

            sum = default(decimal);

            if (!Validator.IsPayout)
            {
                return false;
            }

            result = default(decimal);
            bool hasResult = false;

            Polly.Retry.RetryPolicy policy = Policy
            .Handle<Exception>()
            .WaitAndRetry(new[]
            {
                    TimeSpan.FromSeconds(2),
                    TimeSpan.FromSeconds(3),
                    TimeSpan.FromSeconds(5)
            }, (exception, timespan, attempt, context) =>
            {
                Logger.Error($"Спроба {attempt}: {exception.Message}");
            });

            Dictionary<int, int> denominationsResult = new Dictionary<int, int>();

            policy.Execute(() =>
            {
                // hasResult is set only after GetPayoutAvailableBills returns without throwing, so
                // it marks a successful attempt.
                result = GetPayoutAvailableBills(out denominationsResult, true);
                hasResult = true;
            });

            // A null dictionary from the attempt is replaced with an empty one, so callers always
            // receive a non-null map.
            denominations = denominationsResult ?? new Dictionary<int, int>();

            sum = result;

            return hasResult;
        }
    }
}
