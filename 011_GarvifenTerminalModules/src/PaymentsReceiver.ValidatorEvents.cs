/*
 * Decides, for each banknote the validator holds in escrow, whether it is stacked, returned or
 * left without a command, and reacts to every other validator event. These events include
 * stacking, return and reject, notes diverted into the payout module, dispensing progress during
 * payouts, transfers back to the stacker, and device faults that become error flags and event-log
 * entries. Acceptance runs in OnValidatorEscrowBill under BillLocker as a chain of checks on
 * CurrentItem. Stacking and payout-module storage are coordinated through shared wait handles
 * (_holdBillEvent, billStackingAllowEvent, _inStackingProcess, _markingNoteInPayout) and the
 * _escrowBill and _storedInPayout fields, some of them touched from background threads. Payout
 * handlers keep CurrentItem.DispensedAmount and the payout record's status in step through
 * PayoutContextManager and close the payout when it completes or fails.
 */
using Interfaces.CashValidator;
using Interfaces.CashValidator.Enums;
using Interfaces.CashValidator.Events;
using Interfaces.Event;
using Interfaces.ClientService;
using Interfaces.PaymentReceiver;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Linq;
using System.Threading;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Payouts;
using Garvifen.BusinessObjects.PR;
using Garvifen.BusinessObjects.Statistic;
using log4net;
using AggregateException = System.AggregateException;
using Utilities;
using Interfaces.Exceptions;

namespace Garvifen.Terminal.Modules
{
    internal partial class PaymentsReceiver : IPaymentsReceiver, INotifyPropertyChanged, Interfaces.IInitializable
    {
        /// <summary>
        /// Sets _escrowBill and raises the busy notification before taking BillLocker. The checks
        /// then run in order: open-payment wait, payout-module marking, BillsManager, item
        /// validity, state, currency, first-bill minimum, sum caps and group limits. Each rejecting
        /// check sends ReturnBill and returns, so later checks never see that note.
        /// </summary>
        private void OnValidatorEscrowBill(object sender, EscrowBillEventArgs e)
        {

            _escrowBill = e.Denomination;
            AddEventValidatorEvent(EventCode.ValidatorEscrowed, string.Format("denom={0};curr={1};", e.Denomination, e.ValidatorCurrency));
            OnValidatorBusy();
            Logger.InfoFormat("Купюра номиналом {0} прошла проверку. Валюта: {1}", e.Denomination, e.ValidatorCurrency);

            lock (BillLocker)
            {
                // In the service menu, or with no positive TerminalId, the handler returns without
                // sending either ReturnBill or StackBill.
                if (_serviceMenuActive || TerminalId <= 0)
                    return;

                try
                {
                    // While payments are closing on a Provider validator with HasBNF, the bill is
                    // returned and the validator disabled. Failures here are only logged so they
                    // do not reach the outer ValidatorException handler, and execution then
                    // continues with the checks below.
                    if (InWaitClosePayments && Validator.ValidatorType == Validators.Provider && Validator.HasBNF)
                    {
                        try
                        {
                            Logger.Info("ReturnBill по причні InWaitClosePayments (OnlyOneBillForChange).");
                            Validator.ReturnBill();
                            Logger.Info("Disable Validator по причні InWaitClosePayments (OnlyOneBillForChange).");
                            Validator.Disable();
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(ex);
                        }
                    }

                    // CurrentDenomination is set before the rejection checks, so it holds the
                    // latest escrowed note even when that note is later returned.
                    CurrentDenomination = e.Denomination;

                    // A note whose storage in the payout module is still being marked in the DB
                    // (see ValidatorOnNoteStored) blocks acceptance of the next note.
                    if (InMarkingNoteInPayoutProcess)
                    {
                        Logger.Info("Купюра буде повернута так як попередня куюра в процесі позначення на модулі видачі.");
                        Validator.ReturnBill();
                        return;
                    }

                    var denom = Convert.ToInt32(e.Denomination);

                    // BillsManager is optional; when it is null, no denomination is refused at
                    // this step.
                    if (BillsManager != null && BillsManager.CanAcceptBill(denom) == false)
                    {
                        Logger.InfoFormat("Прием купюр номиналом {0} запрещен", denom);

                        Validator.ReturnBill();

                        OnBillIncorrect(denom);

                        return;
                    }

                    if (CurrentItem.IsValid == false)
                    {
                        Logger.Info("Купюра не будет принята, так как сервис не прошел валидацию");
                        Validator.ReturnBill();

                        return;
                    }

                    if (_state != PrState.PaymentProcess)
                    {
                        Logger.Info("Модуль не готов к приему купюр. Купюра будет возвращена");
                        Validator.ReturnBill();

                        return;
                    }

                    if (Convert.ToInt32(e.ValidatorCurrency) !=
                        CurrentItem.Service.Service.Currency.CurrencyID)
                    {
                        Logger.Info("Валюта не совпадает. Купюра будет возвращена");
                        Validator.ReturnBill();

                        return;
                    }

                    // The FirstBill minimum applies only while CurrentItem.PayId is 0. Example:
                    // FirstBill 50 and a 20 note give ReturnBill and OnFirstBillIncorrect(50).
                    if (CurrentItem.PayId == 0)
                    {
                        if (CurrentItem.Service.Service.FirstBill.HasValue)
                        {
                            if (Convert.ToInt32(e.Denomination) < CurrentItem.Service.Service.FirstBill.Value)
                            {
                                Logger.InfoFormat("Номинал первой купюры должен быть не менее {0}. Купюра будет возвращена",
                                                  CurrentItem.Service.Service.FirstBill.Value);
                                Validator.ReturnBill();
                                OnFirstBillIncorrect(CurrentItem.Service.Service.FirstBill.Value);

                                return;
                            }
                        }
                    }

                    //текущая сумма + коммиссия
                    var fullsum = CurrentItem.TotalCashSum + e.Denomination;

                    //высчитываем сумму, необходимую для оплаты
                    var sumToBePaid = fullsum >= CurrentItem.MaxPossibleCash ? CurrentItem.PayMax : fullsum;

                    //высчитываем комиссию
                    var commission = CurrentItem.GetCommissionByPaySum(sumToBePaid);

                    //высчитывем сумму, которую стоит ориентировать при укладывании купюры
                    var sum = fullsum - commission;

                    // Example for the sums above: TotalCashSum 900 and a 200 note give fullsum
                    // 1100. If MaxPossibleCash is 1000, commission is taken for PayMax instead of
                    // 1100, and sum = 1100 minus that commission is what the caps below compare.
                    if (CurrentItem.Service.Service.PayMax.HasValue)
                    {
                        // These per-service caps apply only when the service defines PayMax and no
                        // user amount was entered; otherwise control goes straight to the group
                        // check below.
                        if (!CurrentItem.UserMoneyInput.HasValue)
                        {
                            // A verified item is capped by VerificationMaxPossibleCash first; the
                            // service PayMax is tested only when that cap is not exceeded.
                            if (CurrentItem.IsVerified && sum > CurrentItem.VerificationMaxPossibleCash)
                            {
                                Logger.Info("Сумма к оплате превысила максимально допустимую по группе. Купюра будет возвращена");
                                Validator.ReturnBill();
                                OnPaymentAmountExceeded(CurrentItem.VerificationMaxPossibleCash, CurrentItem);

                                return;
                            }
                            else if (sum > CurrentItem.Service.Service.PayMax.Value)//если сумма к оплате превысила максимально допустимую, то возвращаем купюру
                            {
                                // Group limits are checked before the PayMax rejection. When they
                                // return false they have already raised their own notification,
                                // and on some branches returned the bill, so no further command is
                                // sent here.
                                if (!ValidatorOnAllContainService(e.Denomination))
                                    return;

                                Logger.Info("Сумма к оплате превысила максимально допустимую. Купюра будет возвращена");

                                Validator.ReturnBill();

                                OnPaymentAmountExceeded(CurrentItem.Service.Service.PayMax.Value, CurrentItem);

                                return;
                            }
                            else if (sum == CurrentItem.Service.Service.PayMax.Value)
                            {
                                // With a card inserted, the bill is held indefinitely while the
                                // card reader is credited. Only an explicit false from Fill
                                // returns the bill; any other result stacks it.
                                if (CardReader?.Device.HasCard ?? false)
                                {
                                    HoldBillInfinite();
                                    if (CardReader?.Device.Fill(CurrentItem.PayId, e.Denomination) == false)
                                    {
                                        Validator.ReturnBill();
                                        return;
                                    }
                                }

                                Validator.StackBill();
                                return;
                            }
                        }
                    }

                    // Normal path: group limits first, then the optional card credit, then
                    // StackBill.
                    if (!ValidatorOnAllContainService(e.Denomination))
                        return;

                    if (CardReader?.Device.HasCard ?? false)
                    {
                        HoldBillInfinite();
                        if (CardReader?.Device.Fill(CurrentItem.PayId, e.Denomination) == false)
                        {
                            Validator.ReturnBill();
                            return;
                        }
                    }

                    Validator.StackBill();
                }
                catch (ValidatorException ex)
                {
                    // Only ValidatorException is caught here; it flags the validator device error
                    // and logs ValidatorError, while other exceptions leave the handler.
                    Logger.ErrorFormat("{0}. Статус: {1}", ex.Message, ex.ValidatorStatusCode);
                    SetErrorType(PR_DEVICE_ERROR_TYPE.DEVICE_VALIDATOR, true);
                    EventManager.AddToEventLog(Interfaces.Event.EventSource.PaymentModule, EventCode.ValidatorError, null);
                }
            }
        }

        /// <summary>
        /// Records that the note goes to the stacker rather than the payout module and releases
        /// threads waiting on _holdBillEvent. billStackingAllowEvent is reset here and set again by
        /// the returning, rejecting and returned handlers.
        /// </summary>
        private void ValidatorOnStackingBill(object sender, EventArgs e)
        {
            _storedInPayout = false;
            _holdBillEvent.Set();

            Utilities.Run.OnBackgroundThread(() =>
            {
                // WaitOne(0) is a non-blocking test. _inStackingProcess stays set while this
                // background task runs, and ValidatorOnNoteStored skips its DB mark if it finds
                // the event set.
                if (!_inStackingProcess.WaitOne(0))
                {
                    _inStackingProcess.Set();
                }

                // Gives a pending payout-module DB mark up to _markingNoteInPayoutTimeout to
                // finish, since that task sets _markingNoteInPayout in its finally block. After
                // the timeout _inStackingProcess is cleared anyway.
                _markingNoteInPayout.WaitOne(_markingNoteInPayoutTimeout);
                _inStackingProcess.Reset();
            }, maxDegreeOfParallelism: 2, priority: ThreadPriority.Normal);

            billStackingAllowEvent.Reset();
            Logger.Info("Купюра будет уложена в кассету");
        }

        /// <summary>
        /// Takes one of two paths. In any of MovingStates the error came while moving notes to the
        /// stacker: it releases _moveAllBillsFromPayoutToStackerEvent, flags VALIDATOR_RETURN_BILL
        /// and returns to ServiceChoice. Otherwise it aborts the open payout with the amount
        /// dispensed so far and reports the error.
        /// </summary>
        private void ValidatorOnErrorDuringPayout(object sender, ErrorDuringPayoutEventArgs e)
        {
            // The error's byte value is appended in hex so the raw device code is kept next to its
            // enum name.
            var eventData = $"{e.Error} ({(byte)e.Error:X}). (sum={e.Sum};curr={e.ValidatorCurrency})";
            EventManager.AddToEventLog(Interfaces.Event.EventSource.PaymentModule, EventCode.ValidatorPayError, eventData);

            if (MovingStates.Contains(State))
            {
                Logger.Error($"Помилка під час переміщення банкноти в стекер. {e.Error} ({(byte)e.Error:X}). Сума: {e.Sum} {e.ValidatorCurrency}");
                _moveAllBillsFromPayoutToStackerEvent.Set();
                SetErrorType(PR_ERROR_TYPE.VALIDATOR_RETURN_BILL, false, true);
                SetState(PrState.ServiceChoice);
                return;
            }

            Logger.Error($"Помилка під час видачі. {e.Error} ({(byte)e.Error:X}). Видано: {e.Sum} {e.ValidatorCurrency}");

            // The payout record is aborted and closed only when a PayoutId is set; the device
            // error and OnErrorDuringPayout are raised either way.
            if (CurrentItem.PayoutId != 0)
            {
                var ncpId = ClientServiceContext.NCPContext?.NCPId;
                PayoutContextManager.ChangePayout(CurrentItem.PayoutId, (int)PayoutStatus.IsAborted, CurrentItem.TotalPaySum, CurrentItem.DispensedAmount, ncpId);

                ClosePayout(CurrentItem);
            }

            SetErrorTypeAfterDefaultPage(PR_DEVICE_ERROR_TYPE.DEVICE_VALIDATOR, true);
            OnErrorDuringPayout(e.Sum);
        }

        private void ValidatorHopperJammed(object sender, DispensingBillEventArgs e)
        {
            // Only the first entry of e.Bills is reported; both fields are empty when Bills is
            // null or empty.
            var bill = e.Bills?.FirstOrDefault();
            var eventMessage = $"denom={bill?.UlDenomination};curr={bill?.ValidatorCurrency}";
            EventManager.AddToEventLog(Interfaces.Event.EventSource.PaymentModule, EventCode.ValidatorHopperJammed, eventMessage);
            Logger.Error("Завантажувальний механізм (хопер) заблокований. (" + eventMessage + ")");

            SetErrorType(PR_DEVICE_ERROR_TYPE.DEVICE_VALIDATOR, true);
        }

        /// <summary>
        /// Handles a note diverted into the payout module. If no stacking task holds
        /// _inStackingProcess, it resets _markingNoteInPayout and marks the last banknote as stored
        /// on a highest-priority background thread; otherwise no DB mark is made. OnNoteStored is
        /// raised in both cases.
        /// </summary>
        private void ValidatorOnNoteStored(object sender, EventArgs e)
        {
            if (!_inStackingProcess.WaitOne(0))
            {
                _markingNoteInPayout.Reset();
                Run.OnBackgroundThread(() =>
                {
                    try
                    {
                        Logger.Info("Позначення купюри як збережену на модулі видачі в БД...");
                        // Waits for a concurrent stacking task to set _inStackingProcess, or for
                        // _inStackingProcessTimeout, before writing to the DB.
                        _inStackingProcess.WaitOne(_inStackingProcessTimeout);
                        PayoutContextManager.MarkLastBanknoteAsStoredInPayout();
                        Logger.Info("Позначено купюру на модулі видачі.");
                    }
                    finally
                    {
                        // Runs even if the DB call throws, so the stacking task's wait and
                        // anything waiting on _markingNoteInPayout are always released.
                        _storedInPayout = true;
                        _inStackingProcess.Set();
                        _markingNoteInPayout.Set();
                    }
                }, maxDegreeOfParallelism: 2, priority: ThreadPriority.Highest);
            }
            else
            {
                Logger.Info("Неможливо позначити купюру як збережену до модулю видачі.");
            }

            Logger.Info("Купюра поміщена у модуль видачі");
            OnNoteStored();
        }

        /// <summary>
        /// e?.Message tolerates null arguments. With an open payout, it stores
        /// payout_validator_error on the item and replays the payout-error handler with the amount
        /// dispensed so far and the not-responding code.
        /// </summary>
        private void ValidatorOnValidatorError(object sender, ValidatorErrorEventArgs e)
        {
            Logger.Info($"Помилка купюроприймача. {e?.Message}");
            EventManager.AddToEventLog(Interfaces.Event.EventSource.PaymentModule, EventCode.ValidatorDeviceError, e?.Message);

            if (CurrentItem.PayoutId != 0)
            {
                CurrentItem["payout_validator_error", VariableType.Text] = "validator_not_respond";
                ValidatorOnErrorDuringPayout(sender,
                    new ErrorDuringPayoutEventArgs((ulong)CurrentItem.DispensedAmount,
                        ValidatorCurrency.Undefined,
                        ErrorDuringPayoutCodes.ValidatorIsNotRespondingForTooLongTime));
            }
        }

        /// <summary>
        /// Treats the first bill's UlDenomination as the cumulative amount dispensed so far, not a
        /// single note. Example: DispensedAmount 100 and UlDenomination 300 give step 200, which is
        /// logged and saved as one payout bill.
        /// </summary>
        private void ValidatorOnBillDispensing(object sender, DispensingBillEventArgs e)
        {
            var bill = e.Bills?.FirstOrDefault();
            if (bill == null)
                return;

            if (CurrentItem.PayoutId != 0)
            {
                // Halts when the cumulative amount exceeds UserMoneyInput, or equals it while
                // HaltPayoutIfDispansedEqual is set; a missing UserMoneyInput counts as 0.
                // Example: input 500 with 600 dispensed logs ValidatorHaltPayoutAboveSum and
                // halts.
                if (bill.UlDenomination > CurrentItem.UserMoneyInput.GetValueOrDefault() ||
                    (HaltPayoutIfDispansedEqual && bill.UlDenomination >= CurrentItem.UserMoneyInput.GetValueOrDefault()))
                {
                    try
                    {
                        if (bill.UlDenomination > CurrentItem.UserMoneyInput.GetValueOrDefault())
                        {
                            var eventData = $"PayoutId={CurrentItem.PayoutId};Dispensed={bill.UlDenomination:C2};PayoutSum={CurrentItem.UserMoneyInput.GetValueOrDefault():C2};";
                            EventManager.AddToEventLogSafe(Interfaces.Event.EventSource.PaymentModule, EventCode.ValidatorHaltPayoutAboveSum, eventData);
                        }

                        Logger.Info($"Видано суму : {bill.UlDenomination} {bill.ValidatorCurrency} >= {CurrentItem.UserMoneyInput.GetValueOrDefault()}");

                        Logger.Info("Відправляємо команду на зупинку видачі.");
                        var result = Validator.HaltPayout();
                        Logger.Info("Команду на завершення видачі " + (result ? "успішно" : "НЕ") + " відправлено.");
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Помилка переривання видачі: " + ex.Message + ".", ex);
                    }
                }

                var step = bill.UlDenomination - CurrentItem.DispensedAmount;

                if (step > 0)
                {
                    Logger.Info($"Видано купюру номіналом: {step} {bill.ValidatorCurrency}");
                    Logger.Info($"Всього видано: {bill.UlDenomination} {bill.ValidatorCurrency}");
                }

                //запись в бд (payout_bill)
                try
                {
                    // AddPayoutBill returns the transaction that is then committed. When step is 0
                    // no bill is added, but any pending _transaction is still committed.
                    if (step != 0)
                    {
                        _transaction = PayoutContextManager.AddPayoutBill(_transaction, CurrentItem.PayoutId, step, BillType.Undefined);
                    }

                    if (_transaction != null)
                    {
                        _transaction.Commit();
                        _transaction = null;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex.Message);
                    _transaction?.Rollback();
                    _transaction = null;
                    throw new Exception(ex.Message);
                }

                CurrentItem.DispensedAmount = bill.UlDenomination;
                // DispensedAmount has just been set to the reported total, so SetOpenTime runs
                // only when that total is 0.
                if (CurrentItem.DispensedAmount == 0)
                    PayoutContextManager.SetOpenTime(CurrentItem.PayoutId);

                var ncpId = ClientServiceContext.NCPContext?.NCPId;
                // The payout stays IsInProcess and is updated with the new totals on every
                // dispensing event.
                PayoutContextManager.ChangePayout(CurrentItem.PayoutId, (int)PayoutStatus.IsInProcess, CurrentItem.TotalPaySum, CurrentItem.DispensedAmount, ncpId);
            }

            OnBillDispensing(bill.UlDenomination);
        }

        /// <summary>
        /// If the final total differs from DispensedAmount, ValidatorOnBillDispensing is replayed
        /// first, so the last step is saved and the halt rule applies. Then the payout is marked
        /// IsCompleted and closed.
        /// </summary>
        private void ValidatorOnBillDispensed(object sender, DispensingBillEventArgs e)
        {
            var bill = e.Bills.FirstOrDefault();

            if (ClientServiceManager.CurrentItem.PayoutId != 0)
            {
                if (bill != null && CurrentItem.DispensedAmount != bill.UlDenomination)
                {
                    ValidatorOnBillDispensing(sender, e);
                }

                Logger.Info($"Видача завершена. Видано: {bill?.UlDenomination} {bill?.ValidatorCurrency}");

                if (CurrentItem.PayoutId != 0)
                {
                    if (bill != null)
                        CurrentItem.DispensedAmount = bill.UlDenomination;
                    var ncpId = ClientServiceContext.NCPContext?.NCPId;
                    PayoutContextManager.ChangePayout(CurrentItem.PayoutId, (int)PayoutStatus.IsCompleted, CurrentItem.TotalPaySum, CurrentItem.DispensedAmount, ncpId);

                    ClosePayout(CurrentItem);
                }
            }

            // Without a bill in the event, listeners get the last recorded DispensedAmount.
            OnBillDispensed(bill?.UlDenomination ?? CurrentItem.DispensedAmount);
        }

        private void ValidatorOnNoteHeldInBezel(object sender, NoteHeldInBezelEventArgs e)
        {
            Logger.Info($"Купюра номіналом {e.Denomination} {e.ValidatorCurrency}) в безелі купюроприймача.");
            OnNoteHeldInBezel(e.Denomination);
        }

        /// <summary>
        /// Returns true when the note may go on to be stacked. For a change service with a verified
        /// manager, the note is first compared with GroupedPossiblePayMax, then with
        /// MaxPossibleCash. Example: MaxPossibleCash 150 and a 200 note give extraAmount 50, and
        /// the branches below decide the outcome. Any exception yields false.
        /// </summary>
        private bool ValidatorOnAllContainService(ulong denomination)
        {
            try
            {
                if (ClientServiceContext.ContainsChangeService)
                {
                    if (ClientServiceManager.IsVerified)
                    {
                        var maxGroupPay = ClientServiceManager.GroupedPossiblePayMax;
                        var extraCash = denomination - maxGroupPay;
                        if (extraCash > 0)
                        {
                            Logger.InfoFormat("Сумма к оплате превысила максимально допустимую суму на {0} грн. Купюра будет возвращена", extraCash);
                            Validator.ReturnBill();
                            OnAllPaymentAmountMoreAllMaxPay(extraCash, ClientServiceManager.ClientServices.ToArray());
                            return false;
                        }
                    }
                }

                var maxCash = ClientServiceManager.MaxPossibleCash;
                var extraAmount = denomination - maxCash;

                if (extraAmount <= 0)
                    return true;

                // Without an open-amount delivery service (IsDelivery, no UserMoneyInput, not
                // fixed price), it asks for an additional service and returns false without
                // sending ReturnBill.
                if (!ClientServiceManager.ClientServices.Any(o =>
                    o.IsDelivery && !o.UserMoneyInput.HasValue && !o.IsFixedPrice))
                {
                    OnNeedAdditionalService();
                    return false;
                }

                // If such a service allows the maximum without client confirmation, a message box
                // is shown (argument 30) and false is returned, again without ReturnBill.
                if (ClientServiceManager.ClientServices.Any(o =>
                    o.IsDelivery && !o.UserMoneyInput.HasValue && !o.IsFixedPrice && o.UseMaxWithoutClientConfirmation))
                {
                    Logger.Debug("Відображення вікна про перевищення ліміту ClientMaxNonIdentifiedSum");
                    UIManager.ShowExceededMaxNonIdentifiedSumMessageBox(30);
                    return false;
                }

                Logger.InfoFormat("Сумма к оплате превысила максимально допустимую суму на {0} грн. Купюра будет возвращена", extraAmount);
                Validator.ReturnBill();
                OnAllPaymentAmountMoreAllMaxPay(extraAmount, ClientServiceManager.ClientServices.ToArray());
                return false;
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Adds MinRequiredCash over all client services and rounds up; for example 10.2 + 5 gives
        /// 16. A total of 0 raises nothing, and errors are only logged.
        /// </summary>
        private void ValidatorOnMinPay()
        {
            try
            {
                var sum = Math.Ceiling(ClientServiceManager.ClientServices.Sum(variable => variable.MinRequiredCash));
                if (sum != 0)
                    OnPaymentAmountLess(sum);
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
            }
        }

        /// <summary>
        /// Records a note moved from the payout module into the stacker. A failed DB mark is only
        /// logged, and the move history is still written.
        /// </summary>
        private void OnBillTransferedToStacker(object sender, BillTransferedToStackerEventArgs e)
        {
            try
            {
                Logger.Info($"Купюру номіналом {e.Denomination} {e.ValidatorCurrency} було укладено в стекер з модулю видачі.");
                if (!PayoutContextManager.MarkBanknoteAsMovedToStacker(e.Denomination, e.BillType))
                {
                    Logger.Info($"Купюру номіналом {e.Denomination} {e.ValidatorCurrency} не вдалося позначити як вкладену у стекер бо її незднайдено у БД.");
                }

                var moveTypeMap = new Dictionary<PrState, BillMoveType>
                {
                    { PrState.MoveAllBillsFromPayOutToStacker, BillMoveType.ServiceOperation },
                    { PrState.OnCassetteExhausted, BillMoveType.CasetteExhausted },
                    { PrState.CashLow, BillMoveType.CashLow }
                };

                // The current State selects the move type; any state missing from the map counts
                // as Payment.
                BillMoveType moveType =
                    moveTypeMap.TryGetValue(State, out var mappedMoveType)
                        ? mappedMoveType
                        : BillMoveType.Payment;

                PayoutContextManager.AddBillToMoveHistory(e.Denomination, 1, moveType);

            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
            }
        }

        private void LogBillStacked(decimal denomination)
        {
            Logger.InfoFormat("Купюра {0} уложена в кассету. Платеж №{1}", denomination, CurrentItem?.PayId);
        }

        /// <summary>
        /// Clears _escrowBill synchronously; everything else runs on a background thread, so the
        /// handler returns before the UPS request, statistics and balance updates finish.
        /// </summary>
        private void OnBillStacked(object sender, BillStackedEventArgs e)
        {
            _escrowBill = null;

            Run.OnBackgroundThread(() => {
                if (CurrentItem.Service.Service.ComputerValueCalculationType.HasValue)
                    CurrentItem[ServiceParameterConsts.TrTurnover] = e.TrTurnover;

                var countryCode = CurrentItem.Service.Service.ZoneInfo?.CountryISOCode;
                var ncpVersion = CurrentItem.Service.Service.NCPVersion;

                // The UPS stacking request is sent only for a created payment (PayId not 0), a
                // service with a country code, and NCP version Ver4.
                if (CurrentItem.PayId != 0 && !string.IsNullOrEmpty(countryCode) && ncpVersion == PaymentVersion.Ver4)
                {
                    try
                    {
                        var request = new UPSRequest
                        {
                            GetTrTurnover = true,
                            TrTurnover = e.TrTurnover,
                            PayId = (int)CurrentItem.PayId
                        };

                        var upsManager = Utilities.DependencyManager.Resolve<BusinessObjects.IUPSManager>();
                        // GetAwaiter().GetResult() blocks this background thread until the
                        // response arrives.
                        var response = upsManager.SendRequestAsync(request, CurrentItem.TerminalAddressID).GetAwaiter().GetResult();
                        // A non-Ok result ends the task early, skipping the card reader stack,
                        // statistics, balance update and log below; an exception instead is only
                        // logged and processing continues.
                        if (response.ResultResponse.Code != ResultCode.Ok)
                        {
                            Logger.ErrorFormat("Помилка позначення вкладеної купюри у терміналі бд та сплати.");
                            return;
                        }
                        Logger.Debug("Купюру вкладено.");
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex.Message, ex);
                    }
                }

                if (!string.IsNullOrEmpty(countryCode))
                    ClientServiceManager.StackInCardReader(CurrentItem.PayId, e.Denomination);

                var denom = (int)e.Denomination;

                ClientBehaviorStatisticsManager.AddClientBehaviorStatistics(
                    CurrentStatisticsSession.Id,
                    BehaviorAction.StackedDenom,
                    new Dictionary<string, object>
                    {
                            {"denom",denom }
                    }
                );

                // Only the client account in the service's currency is credited, with the note
                // added to both balance and cash sum. With no such account, nothing is credited.
                int idCurrency = CurrentItem.Service.Service.Currency.CurrencyID;
                var accountByService = ClientServiceManager.CurrentItem.Service.ClientTransactionAccounts
                    .FirstOrDefault(cta => cta.Currency.CurrencyID == idCurrency);

                if (accountByService != null)
                {
                    accountByService.ClientCurrentBalance += e.Denomination;
                    accountByService.ClientTransactionCashSum += e.Denomination;
                }

                SaveStatistic(StatisticTypes.Nominal, denom, 1);
                LogBillStacked(e.Denomination);

            }, maxDegreeOfParallelism: 1, priority: ThreadPriority.Highest);

            return;
        }

        /// <summary>
        /// Releases waiters on _holdBillEvent, and re-allows stacking unless a payout-module DB
        /// mark is still in progress.
        /// </summary>
        private void ValidatorOnReturningBill(object sender, EventArgs e)
        {
            _holdBillEvent.Set();
            if (!InMarkingNoteInPayoutProcess) billStackingAllowEvent.Set();
            Logger.Info("Купюра будет возвращена");
        }

        private void ValidatorOnRejectingBill(object sender, RejectingBillEventArgs e)
        {
            AddReturnBillToHistory();
            _escrowBill = null;
            AddEventValidatorEvent(EventCode.ValidatorReturning, null);
            if (!InMarkingNoteInPayoutProcess) billStackingAllowEvent.Set();
            // UnsuccessfulTries starts at 1 when null and counts up with each reject.
            UnsuccessfulTries = UnsuccessfulTries == null ? 1 : (UnsuccessfulTries + 1);
            // The reject code is logged as a two-digit hex byte together with the validator's
            // description.
            Logger.InfoFormat("Купюра возвращается. Код ошибки: 0x{0:X2} ({1})", Convert.ToByte(e.ValidatorRejectCode),
                Validator.GetRejectCodeDescr(e.ValidatorRejectCode));
            SaveStatistic(StatisticTypes.Errors, (int)ErrorKeys.ErrorBill);
        }

        /// <summary>
        /// Clears _escrowBill, records the return in history and the event log, and releases the
        /// same wait handles as ValidatorOnReturningBill.
        /// </summary>
        private void ValidatorOnBillReturned(object sender, EventArgs e)
        {
            AddReturnBillToHistory();
            _escrowBill = null;
            AddEventValidatorEvent(EventCode.ValidatorReturning, null);
            _holdBillEvent.Set();
            if (!InMarkingNoteInPayoutProcess) billStackingAllowEvent.Set();
            Logger.Info("Купюра возвращена");
        }

        private void ValidatorOnHoldingBill(object sender, EventArgs e)
        {
            Logger.Info("Купюра задержана на 10 сек");
        }

        private void ValidatorOnCheated(object sender, EventArgs e)
        {
            Logger.Info("Попытка жульничества");
            // The payment id is added to the event only when PayId is not 0; EventManager may be
            // null here.
            var message = CurrentItem.PayId == 0 ? null : string.Format("payId={0};", CurrentItem.PayId);
            EventManager?.AddToEventLogSafe(Interfaces.Event.EventSource.PaymentModule, EventCode.ValidatorCheated, message);
        }

        /// <summary>
        /// Releases any wait on moving all bills to the stacker. The first Disabled event while
        /// ValidatorNotInitialized is true clears the flag and raises OnValidatorInitialized once.
        /// </summary>
        private void ValidatorOnDisabled(object sender, EventArgs e)
        {
            Logger.Info("Устройство заблокировано");
            _moveAllBillsFromPayoutToStackerEvent.Set();
            if (ValidatorNotInitialized)
            {
                ValidatorNotInitialized = false;
                OnValidatorInitialized();
            }
        }

        private void ValidatorOnPowerUp(object sender, PowerUpEventArgs e)
        {
            string msg = "Питание восстановлено. ";

            // The two flags are appended with no separator, so both together yield one joined
            // string, in the log text and in eventData alike.
            if (e.BillInStacker)
                msg += "Купюра в кассете";

            if (e.BillInValidator)
                msg += "Купюра в механизме купюроприемника";

            Logger.Info(msg);

            string eventData = string.Empty;

            if (e.BillInStacker)
                eventData += "Bill in stacker";

            if (e.BillInValidator)
                eventData += "Bill in validator";

            EventManager.AddToEventLog(Interfaces.Event.EventSource.PaymentModule, EventCode.ValidatorPowerUp, eventData);

            // After power-up the validator is reset and disabled, then its part and serial numbers
            // are registered as a kiosk device. A ValidatorException flags the device error, while
            // other exceptions leave the handler.
            try
            {
                Validator.Reset();
                Validator.Disable();
                var validatorPart = Validator.PartNumber;
                var validatorNumber = Validator.SerialNumber;
                Logger.InfoFormat("Валидатор. Код изделия: {0}. Серийный номер: {1}. Подключен на {2}",
                Validator.PartNumber, Validator.SerialNumber, Validator.PortName);

                var manager = Utilities.DependencyManager.Resolve<Interfaces.DB.IDBKioskDeviceManager>();
                manager.AddToKioskDevices(Interfaces.Device.DeviceType.Validator, validatorPart, validatorNumber, string.Empty, false);
            }
            catch (ValidatorException ex)
            {
                Logger.ErrorFormat("{0}. Статус: {1}", ex.Message, ex.ValidatorStatusCode);
                SetErrorType(PR_DEVICE_ERROR_TYPE.DEVICE_VALIDATOR, true);
                EventManager.AddToEventLog(Interfaces.Event.EventSource.PaymentModule, EventCode.ValidatorError, null);
            }
        }

        private void ValidatorOnPause(object sender, EventArgs e)
        {
            Logger.Info("Пауза в работе");
        }

        private void ValidatorOnFailure(object sender, FailureEventArgs e)
        {
            // The failure code is shown as a two-digit hex byte with the validator's description,
            // in both the log and the event data.
            Logger.InfoFormat("Код ошибки: 0x{0:X2} ({1})",
                Convert.ToByte(e.ValidatorFailureCode),
                Validator.GetFailureCodeDescr(e.ValidatorFailureCode));

            SetErrorType(PR_DEVICE_ERROR_TYPE.DEVICE_VALIDATOR, true);
            EventManager.AddToEventLog(Interfaces.Event.EventSource.PaymentModule, EventCode.ValidatorFailure,
                string.Format("0x{0:X2}.{1}", Convert.ToByte(e.ValidatorFailureCode), Validator.GetFailureCodeDescr(e.ValidatorFailureCode)));
        }

        /// <summary>
        /// With an open cassette, IsCassettedRemoved is set, and if that cassette holds bills
        /// VALIDATOR_OVERFLOW is flagged and its id goes into the event. The removal and device
        /// error flags are set in every case.
        /// </summary>
        private void ValidatorOnCassetteRemoved(object sender, EventArgs e)
        {
            Logger.Info("Кассета снята");

            Cassette lastCassette = PaymentContextManager.LastOpenCassette;
            string casseteId = null;
            if (lastCassette != null)
            {
                IsCassettedRemoved = true;
                if (lastCassette.BillsInfos.Count > 0)
                {
                    SetErrorType(PR_ERROR_TYPE.VALIDATOR_OVERFLOW, true, true);
                    casseteId = lastCassette.CassetteID.ToString();
                }
            }

            SetErrorType(PR_ERROR_TYPE.  VALIDATOR_CARTRIDGE_REMOVED, false, true);
            SetErrorType(PR_DEVICE_ERROR_TYPE.DEVICE_VALIDATOR, true);
            EventManager.AddToEventLog(Interfaces.Event.EventSource.PaymentModule, EventCode.ValidatorCassetteRemoved, casseteId);
        }

        private void ValidatorOnCassetteFull(object sender, EventArgs e)
        {
            Logger.Info("Кассета заполнена");
            SetErrorType(PR_DEVICE_ERROR_TYPE.DEVICE_VALIDATOR, true);
            // Uses the cartridge-removed error type with true as the second argument, while
            // ValidatorOnCassetteRemoved passes false for the same type.
            SetErrorType(PR_ERROR_TYPE.VALIDATOR_CARTRIDGE_REMOVED, true, true);
            EventManager.AddToEventLog(Interfaces.Event.EventSource.PaymentModule, EventCode.ValidatorBillCassetteFull, null);
        }

        private void ValidatorOnBusy(object sender, BusyEventArgs e)
        {
            Logger.InfoFormat("Устройство занято и будет готово через {0} мс", e.MilliSec);
            EventManager.AddToEventLog(Interfaces.Event.EventSource.PaymentModule, EventCode.ValidatorBusy, string.Format("{0} мс", e.MilliSec));
        }

        /// <summary>
        /// The device error is flagged first; InValidator and InCassette may both be set, and each
        /// then logs its own event.
        /// </summary>
        private void ValidatorOnBillJammed(object sender, BillJammedEventArgs e)
        {
            SetErrorType(PR_DEVICE_ERROR_TYPE.DEVICE_VALIDATOR, true);

            if (e.InValidator)
            {
                Logger.Info("Купюра зажевана в механизме купюроприемника");
                EventManager.AddToEventLog(Interfaces.Event.EventSource.PaymentModule, EventCode.ValidatorBillJammedInValidator, null);
            }

            if (e.InCassette)
            {
                Logger.Info("Купюра зажевана в кассете");
                EventManager.AddToEventLog(Interfaces.Event.EventSource.PaymentModule, EventCode.ValidatorBillJammedInCassette, null);
            }
        }
    }
}
