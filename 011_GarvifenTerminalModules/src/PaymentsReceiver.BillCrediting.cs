// ReSharper disable UseStringInterpolation
// ReSharper disable RedundantEmptyFinallyBlock
// ReSharper disable RedundantArgumentDefaultValue
// ReSharper disable EmptyConstructor
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using PaymentModules;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Client;
using Garvifen.BusinessObjects.Payments;
using Garvifen.BusinessObjects.PR;
using Interfaces;
using Interfaces.CashValidator;
using Interfaces.CashValidator.Enums;
using Interfaces.CashValidator.Events;
using Interfaces.ClientService;
using Interfaces.DB;
using Interfaces.Event;
using Interfaces.Modules;
using Interfaces.PaymentReceiver;
using Interfaces.UI;
using Garvifen.Terminal.Modules.Helper;
using Utilities;
using Utilities.ExtensionHelpers;

namespace Garvifen.Terminal.Modules
{
    internal partial class PaymentsReceiver : IPaymentsReceiver, INotifyPropertyChanged, IInitializable
    {
        #region Constants

        /// <summary>
        /// Status code passed to PaymentContextManager.ClosePayment when a payment whose ServiceId
        /// is 0 is closed right after a bill is credited to it.
        /// </summary>
        private const int PaymentStatusComplete = 16;

        #endregion

        #region Fields

        #region Private
        
        private static readonly ILog Logger = LogManager.GetLogger("PaymentsReceiver");
        private static object _closePaymentLocker = new object();
        /// <summary>
        /// Static, so one stacked-bill handler runs at a time across all instances;
        /// ReceivedBillFromValidator holds it for the whole handling of a bill.
        /// </summary>
        private static readonly object BillLocker = new object();
        private static readonly object CompleteReceiveLocker = new object();
        /// <summary>
        /// FIFO lock entered by ReceivedBillFromValidator after any payment closing has finished,
        /// and released in its finally block after the payout waits are done.
        /// </summary>
        private static readonly QueuedLock StackBillLocker = new QueuedLock();
        private static readonly QueuedLock EnableReciveLocker = new QueuedLock();
        private static bool PrinterIsBusy = false;
        /// <summary>
        /// Created signaled, so the first WaitOne passes at once and later callers block until Set.
        /// </summary>
        private static readonly AutoResetEvent _validatorReInitializationLock = new AutoResetEvent(true);

        #endregion

        #region Swich Cash Init
                
        /// <summary>
        /// Passed to AddPaymentBill with each credited bill and reset to false after every
        /// crediting pass, so only the bill being credited carries a true value; volatile so writes
        /// from other threads are seen.
        /// </summary>
        private static volatile bool storedInPayout = false;

        #endregion

        #endregion

        #region Methods

        /// <summary>
        /// A non-null State means the validator is blocked: the VALIDATOR_BLOCKED flag is raised
        /// and the state is written to the event log. A null State clears the flag and logs the
        /// unlock event without data.
        /// </summary>
        private void ValidatorOnVlaidatorBlocked(object sender, VlaidatorBlockedEventArgs e)
        {
            if (e.State.HasValue)
            {
                Logger.Warn(string.Format("Валідатор заблоковано BlockedState:{0}.", e.State));
                SetErrorType(PR_DEVICE_ERROR_TYPE.VALIDATOR_BLOCKED, true);
                EventManager.AddToEventLog(EventSource.ES_PAYMENT_RECEIVER, EventCode.validatorBlocked, string.Format("LockedState:{0}", e.State));
            }
            else
            {
                Logger.Warn(string.Format("Валідатор розблоковано BlockedState:{0}.", e.State));
                SetErrorType(PR_DEVICE_ERROR_TYPE.VALIDATOR_BLOCKED, false);
                EventManager.AddToEventLog(EventSource.ES_PAYMENT_RECEIVER, EventCode.validatorUnLocked);
            }
        }

        /// <summary>
        /// Writes the event only when no screen is shown or the start/default page is shown, so
        /// events are not logged during a customer session. If UIManager is null the page name is
        /// null, so the event is still logged.
        /// </summary>
        private void AddEventValidatorEvent(EventCode code, string data)
        {
            if ((string.IsNullOrEmpty(UIManager?.ScreenPageName) || UIManager.IsStartOrDefaultPage))
            {
                EventManager?.AddToEventLogSafe(EventSource.ES_PAYMENT_RECEIVER, code, data);
            }
        }

        /// <summary>
        /// Throttled: the lock guards _lastSaveBillsHistory, and at most one record is written per
        /// 1.5 s window.
        /// </summary>
        private void AddReturnBillToHistory()
        {
            if (!SaveReturnBillHistory)
                return;

            lock (_saveBillsHistoryLocker)
            {
                // Example: a return at time t is recorded and moves the limit to t+1.5 s; a second
                // return at t+1 s is dropped, and one at t+1.6 s is recorded.
                if (_lastSaveBillsHistory > DateTime.Now)
                    return;

                _lastSaveBillsHistory = DateTime.Now.AddMilliseconds(1500);

                Logger.Info($"Додавання повернутої банкноти (номінал: {_escrowBill?.ToString() ?? "unknown"}) в БД.");
                // The escrow denomination may be null, and the history record then carries no
                // denomination.
                BillsManager.AddReturnBillToHistory(PaymentContextManager.LastOpenCassetteId, CurrentItem?.GetPayIdOrKioskLockId(), (int?)_escrowBill);
            }
        }
        private static readonly object _saveBillsHistoryLocker = new object();

        /// <summary>
        /// Replaces the cached routing map as a whole whenever the accepted-bill settings change.
        /// </summary>
        private void BillAcceptInfosUtpdated(object sender, EventArgs e)
        {
            _banknoteRouting = BillsManager.GetBanknoteRouting();
        }

        /// <summary>
        /// Returns true only when the denomination is present in BanknoteRouting and its value is
        /// true. Example: with {200: true, 500: false}, 200 gives true, while 500 and an unlisted
        /// 100 both give false.
        /// </summary>
        public bool CheckDenomRoute(int denom)
        {
            bool route;
            return BanknoteRouting.TryGetValue(denom, out route) && route;
        }
        
        
        /// <summary>
        /// Runs only for payout validators. When the payout module holds cash and the terminal has
        /// no cash payments yet, has a new cassette, or has no open cassette, it logs the notes by
        /// denomination, installs a new cassette and moves every note to the stacker. Any exception
        /// is logged and swallowed.
        /// </summary>
        private void CheckIfThereAreBanknotesInPayoutOnNewCassette()
        {
            try
            {
                var paymentCount = PaymentContextManager.CashPaymentCount;
                
                if(Validator.IsPayout)
                {
                    Dictionary<int, int> notesAvailable;
                    var availableBillsCash = GetPayoutAvailableBills(out notesAvailable, false);

                    if (availableBillsCash <= 0) return;

                    var openCassetteId = PaymentContextManager.LastOpenCassetteId;

                    // Returns only when all three hold. Example: 5 payments, IsNewCassette false
                    // and cassette 12 returns; 0 payments continues to the unload.
                    if (paymentCount != 0 && !IsNewCassette && openCassetteId != 0) return;

                    if (TerminalId > 0)
                    {
                        Logger.Warn($"На модулі видачі є банкноти загальна сума {availableBillsCash:C2} грн, при не відкритій касеті, банкноти бдуть згружені.");

                        foreach (var amount in notesAvailable)
                        {
                            Logger.Error($"{amount.Key} UAH - {amount.Value} шт.");
                        }

                        TryInstallNewCassette();

                        string message;
                        // The lambda that sets the DispatchOutMoneyStackerFull state is handed to
                        // the move. A true result ends the method; on false the explanation
                        // returned in message is logged.
                        if (MoveAllBillsFromPayoutToStackerInternal(() => SetState(PrState.DispatchOutMoneyStackerFull), out message)) return;
                        Logger.Error(message);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Only in a moving state: a background thread waits for EndBillMoving to signal the move
        /// event, up to the timeout. On timeout the event is reset. BV_PARKED is cleared in both
        /// cases.
        /// </summary>
        private void WaitFloatingEmptyCass()
        {
            if (MovingStates.Contains(_state))
            {
                Utilities.Run.OnBackgroundThread(() =>
                {
                    if (!_moveAllBillsFromPayoutToStackerEvent.WaitOne(_moveAllBillsFromPayoutToStackerEventTimeout))
                    {
                        _moveAllBillsFromPayoutToStackerEvent.Reset();
                    }
                    SetErrorType(PR_ERROR_TYPE.BV_PARKED, false, true);
                }, 2, ThreadPriority.Normal);
            }
        }

        /// <summary>
        /// Runs on a background thread. Bill routing is set before the payout check, so the unload
        /// decision runs after routing is configured.
        /// </summary>
        private void OnValidatorInitialized()
        {
            Utilities.Run.OnBackgroundThread(() =>
            {
                SetBillsRouting();
                CheckIfThereAreBanknotesInPayoutOnNewCassette();


            }, 2, ThreadPriority.Normal);
        }

        /// <summary>
        /// Служит для установки в платеж идентификатора "родительского" платежа. В случае если создается новый платеж, для которого родитель - 
        /// держатель предыдущего сервиса (является сдачей с прошлого), проверяет дублирует ли родитель перового сервис "создаваймого" платежа.
        /// </summary>
        /// <param name="clientService">Тукущий сервис</param>
        /// <param name="parentPayId">Родитель (PayId Предыдущего сервиса)</param>
        /// <returns></returns>
        private long? GetPerentPayId(IClientService clientService, long? parentPayId)
        {
            // Example: ServiceId 0 with parentPayId null or 0 and LatestPayId 123 gives 123.
            // ServiceId 0 with LatestPayId 0, or any nonzero ServiceId, returns parentPayId
            // unchanged.
            if (clientService.ServiceId == 0 && (!parentPayId.HasValue || parentPayId == 0))
            {
                if (ClientServiceContext.LatestPayId != 0)
                {
                    return ClientServiceContext.LatestPayId;
                }
            }
            return parentPayId;
        }

        /// <summary>
        /// Only in a moving state: signals the event that WaitFloatingEmptyCass waits on, clears
        /// BV_PARKED and returns the module to Prepare.
        /// </summary>
        public void EndBillMoving()
        {
            if (MovingStates.Contains(_state))
            {
                _moveAllBillsFromPayoutToStackerEvent.Set();
                SetErrorType(PR_ERROR_TYPE.BV_PARKED, false, true);
                SetState(PrState.Prepare);
            }
        }

        protected bool AllowOfflineWork { get { return RemoteController.AllowOfflineWork; } }


        /// <summary>
        /// Recomputes the three block flags from the current ReceivePaymentsEnabled value of each
        /// source. A null source leaves its flag as it was.
        /// </summary>
        private void UpdatePaymentNotifierData()
        {
            if (ConnectionManager != null)
            {
                SetErrorType(PR_ERROR_TYPE.NET_IS_BLOCKED, !ConnectionManager.ReceivePaymentsEnabled, true);
            }

            if (RemoteController != null)
            {
                SetErrorType(PR_ERROR_TYPE.REPR_IS_BLOCKED, !RemoteController.ReceivePaymentsEnabled, true);
            }

            if (_paymentsSender != null)
            {
                SetErrorType(PR_ERROR_TYPE.SENDER_IS_BLOCKED, !_paymentsSender.ReceivePaymentsEnabled, true);
            }
        }

        /// <summary>
        /// Clears the flag that matches the sender's type. The first matching check wins, and a
        /// sender of any other type changes nothing.
        /// </summary>
        private void OnEnableReceivePayments(object sender, EventArgs e)
        {
            if (sender is IConnectionManager)
            {
                SetErrorType(PR_ERROR_TYPE.NET_IS_BLOCKED, false, true);
            }
            else if (sender is IRemoteController)
            {
                SetErrorType(PR_ERROR_TYPE.REPR_IS_BLOCKED, false, true);
            }
            else if (sender is IPaymentsSender)
            {
                SetErrorType(PR_ERROR_TYPE.SENDER_IS_BLOCKED, false, true);
            }
        }

        /// <summary>
        /// Raises the flag that matches the sender's type. A database manager sender raises the
        /// same SENDER_IS_BLOCKED flag as the payments sender.
        /// </summary>
        private void OnDisableReceivePayments(object sender, EventArgs e)
        {
            if (sender is IConnectionManager)
            {
                Logger.Warn(
                    "Продолжительное отсутствие сетевого соединения");
                SetErrorType(PR_ERROR_TYPE.NET_IS_BLOCKED, true, true);
            }
            else if (sender is IRemoteController)
            {
                Logger.Warn(
                    "Количество неудачных попыток подключений к серверу превысило максимально допустимое значение");
                SetErrorType(PR_ERROR_TYPE.REPR_IS_BLOCKED, true, true);
            }
            else if (sender is IPaymentsSender)
            {
                Logger.Warn("Количество неотправленных платежей превысило максимально допустимое значение");
                SetErrorType(PR_ERROR_TYPE.SENDER_IS_BLOCKED, true, true);
            }
            else if (sender is IDBManager)
            {
                Logger.Warn("База данных повреждена");
                SetErrorType(PR_ERROR_TYPE.SENDER_IS_BLOCKED, true, true);
            }
        }

        /// <summary>
        /// Происходит каждый раз при успешном принятии купюры. Зачисляет в основной платёж.
        /// </summary>
        /// 
        /// <param name="e">Данные принятой купюры</param>
        protected void ReceivedBillFromValidator(object sender, BillStackedEventArgs e)
        {
            // The whole handling runs under BillLocker, so two stacked bills are never credited at
            // the same time.
            lock (BillLocker)
            {
                // While payments are waiting to close on a BV20 with HasBNF, the bill is returned
                // and the validator disabled; failures are only logged. Execution then continues
                // below.
                if (InWaitClosePayments && Validator.ValidatorType == Validators.BV20 && Validator.HasBNF)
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

                AddEventValidatorEvent(EventCode.valitatorBillStacked, string.Format("denom={0};curr={1};", e.Denomination, e.ValidatorCurrency));

                // In DispatchOutMoneyProcessing the stacked note came from the payout module. It
                // is marked as moved in the payout records and is not credited. The return happens
                // before the try block, so the finally steps do not run.
                if (State == PrState.DispatchOutMoneyProcessing)
                {
                    try
                    {
                        Logger.Info($"Купюру номіналом {e.Denomination} {e.ValidatorCurrency} було укладено в стекер з модулю видачі.");
                        if (!PayoutContextManager.MarkBanknoteAsMovedToStacker(e.Denomination, e.BillType))
                        {
                            Logger.Info($"Купюру номіналом {e.Denomination} {e.ValidatorCurrency} не вдалося позначити як вкладену у стекер бо її незднайдено у БД.");
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex.Message, ex);
                    }
                    return;
                }

                decimal denom = e.Denomination;
                bool isCounterfeit = e.Fake;




                if (isCounterfeit)
                {
                    Logger.Info(
                        $"Купюра номиналом {denom} уложена в кассету. Валюта: {e.ValidatorCurrency}. Тип {e.BillType}. Купюра фальшивая");



                }
                else
                {
                    Logger.InfoFormat(
                        $"Купюра номиналом {e.Denomination} уложена в кассету. Валюта: {e.ValidatorCurrency}. Тип {e.BillType}.");
                }



                // sum holds the amount still to be credited. repeat forces another pass even when
                // sum is already 0.
                decimal sum = denom;
                bool repeat = false;

                try
                {
                    // WaitOne(0) tests the event without blocking. If payments are still closing,
                    // the method blocks until closing completes, and the PayId that was current
                    // before the wait becomes the parent of the payment created for this bill.
                    if (!_completeReceiveEvent.WaitOne(0))//Закрытие платежек еще идет. Ждем его завершения...
                    {
                        if (State == PrState.WaitForPayments)
                        {
                            UIManager.ShowValidationWindow();
                        }
                        var waitId = CurrentItem?.PayId;
                        Logger.InfoFormat("Модуль в процесі закриття платежів. Очікуання готовностості модуля для створення зажовки...");
                        _completeReceiveEvent.WaitOne();
                        _parentPayId = waitId;
                    }
                    
                    StackBillLocker.Enter();

                    // Kept reset while the bill is credited and set again in the finally block.
                    billStackingAllowEvent.Reset();

                    // In the service menu the bill stays in the stacker but is credited nowhere.
                    if (!_serviceMenuActive)//Если сервисное меню, не добавляем деньги никуда
                    {
                        if (TerminalId > 0)
                        {
                            // all is the sum at the start of a pass. A pass that ends with all
                            // equal to sum increments forEachCount, and moving to a different
                            // unpaid service resets it. In the existing-payment branch all is set
                            // to the post-credit sum, so such passes always count.
                            decimal all = sum;
                            int forEachCount = 0, old = 0;
                            
                            while (sum != 0 || repeat)
                            {
                                repeat = false;
                                // Makes the first unpaid service current. If it is the same index
                                // as on the previous pass the counter is kept; otherwise the
                                // counter is reset and the index remembered. old starts at 0, so
                                // index 0 on the first pass keeps the counter at 0.
                                foreach (IClientService item in ClientServiceManager.ClientServices)
                                {
                                    if (!item.IsPaid)
                                    {
                                        ClientServiceManager.CurrentIndex = ClientServiceManager.ClientServices.IndexOf(item);
                                        if (old == ClientServiceManager.CurrentIndex)
                                            break;

                                        forEachCount = 0;
                                        old = ClientServiceManager.CurrentIndex;
                                        break;
                                    }
                                }
                                // After three counted passes a chewed service is added to take the
                                // remainder, and the loop breaks once that pass has credited it.
                                if (forEachCount > 2)
                                {
                                    Logger.FatalFormat("Всі сервіси оплачені, немає куди зарахувати {0} грн. Створюємо і зараховуємо на сервіс зажовки...", sum);
                                    ClientServiceManager.AddChewedService();
                                }

                                IClientService currentItem = CurrentItem;
                                // With no current item the method returns; the finally block still
                                // releases the events and the queued lock.
                                if (currentItem == null)
                                {
                                    Logger.FatalFormat("В списке платежей (количество = {0}) не удалось найти неоплаченый. ", ClientServiceManager.ClientServices.Count);
                                    return;
                                }
                                
                                // A payment with ServiceId 0 is still created and credited, and is
                                // closed at the end of this pass.
                                if (currentItem.ServiceId == 0)
                                {
                                    Logger.FatalFormat("Не выбран сервис. Купюра принята, но не добавлена на платеж. Текущий сервис: {0} ({1})", currentItem, ClientServiceManager.IsDefaultState);
                                }
                                
                                if (currentItem.PayId == 0)
                                {
                                    Logger.DebugFormat("Создание платежа...");
                                    // Offsets the open time by 10 ms per service index, so
                                    // payments opened from one bill get distinct, ordered times.
                                    // Example: index 2 adds 20 ms.
                                    currentItem.PayOpenTime = GetPayOpenTime(currentItem) + TimeSpan.FromMilliseconds(10 * ClientServiceManager.CurrentIndex);
                                    if (CurrentItem.PaymentMethod.PayMethodType() != PaymentMethodTypes.Cash.GetId())
                                    {
                                        currentItem.PaymentMethod = PaymentMethod.Cash.GetId();
                                    }

                                    // The returned value becomes the amount still to be credited
                                    // on later passes.
                                    sum = ProcessMoneyInput(currentItem, sum);

                                    // Without a kiosk lock a new unique id is generated from
                                    // TerminalId. With a lock, the lock id becomes the PayId and
                                    // the lock is marked as sent.
                                    if (currentItem.KioskLockId == 0)
                                    {
                                        currentItem.PayId = DispatcherCommon.GetUniqueId(TerminalId, true);
                                    }
                                    else
                                    {
                                        Logger.Info($"Для формирования номера платежа используется блокировка");
                                        currentItem.PayId = currentItem.KioskLockId;
                                        PaymentContextManager.MarkKioskLockAsSent(currentItem.KioskLockId);
                                    }

                                    try
                                    {
                                        // The NFC card number check is skipped when the service
                                        // requires online validation.
                                        var skip = currentItem.Service?.Service?.OnlineValidation == true;
                                        if (!skip)
                                        {
                                            RequisitesValidator?.CheckingNfcCardNumber(CurrentItem);
                                        }
                                        // OpenPayment and AddPaymentBill share _transaction, so
                                        // opening the payment and recording the bill are committed
                                        // together.
                                        _transaction = PaymentContextManager.OpenPayment(currentItem, GetPerentPayId(currentItem, _parentPayId), _transaction);

                                        Logger.InfoFormat($"Платеж #{currentItem.PayId} открыт");

                                        if (denom != 0)
                                        {

                                            _transaction = PaymentContextManager.AddPaymentBill(
                                                _transaction,
                                                currentItem.PayId,
                                                _parentPayId,
                                                denom,
                                                currentItem.TotalCashSum,
                                                currentItem.TotalPaySum,
                                                currentItem.TotalCommSum,
                                                e.BillType,
                                                storedInPayout,
                                                UnsuccessfulTries,
                                                isCounterfeit);
                                        }

                                        // Committing and then nulling the field makes the next
                                        // pass start a fresh transaction.
                                        if (_transaction != null)
                                        {
                                            _transaction.CheckAndCommit(true);
                                            _transaction = null;
                                        };

                                    }
                                    catch (Exception ex)
                                    {
                                        // On failure the shared transaction is rolled back and a
                                        // new exception carrying the message is thrown. This
                                        // leaves the loop, and the finally block still runs.
                                        Logger.Error(ex.Message);
                                        _transaction.CheckAndRollback(false);
                                        throw new Exception(ex.Message);
                                    }
                                    // The first payment opened in the chain becomes the parent of
                                    // the payments opened after it.
                                    if (!_parentPayId.HasValue)
                                    {
                                        Logger.InfoFormat("Устанавливаем Parent ID {0}", currentItem.PayId);
                                        _parentPayId = currentItem.PayId;
                                    }
                                }
                                else
                                {
                                    // The current service already has a payment, so the bill is
                                    // added to it instead of opening a new one.
                                    Logger.InfoFormat("Продолжаем добавлять деньги на платеж {0} с Parent ID #{1}", currentItem.PayId, _parentPayId);
                                    sum = ProcessMoneyInput(currentItem, sum);

                                    all = sum;
                                    try
                                    {
                                        if (denom != 0)
                                        {
                                            _transaction = PaymentContextManager.AddPaymentBill(_transaction,
                                                                              currentItem.PayId,
                                                                              _parentPayId,
                                                                              denom,
                                                                              currentItem.TotalCashSum,
                                                                              currentItem.TotalPaySum,
                                                                              currentItem.TotalCommSum,
                                                                              e.BillType,
                                                                              storedInPayout,
                                                                              UnsuccessfulTries,
                                                                              isCounterfeit);


                                        }
                                        if (_transaction != null)
                                        {
                                            _transaction.CheckAndCommit(true);
                                            _transaction = null;
                                        };

                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.Error(ex.Message);
                                        _transaction.CheckAndRollback(false);
                                        throw new Exception(ex.Message);
                                    }

                                    Logger.DebugFormat("PayId: {0}, parent: {1}, denomanation: {2}, cash: {3}, pay: {4}, comm: {5}",
                                        currentItem.PayId, _parentPayId, denom,
                                        currentItem.TotalCashSum, currentItem.TotalPaySum, currentItem.TotalCommSum);
                                    Logger.InfoFormat("Добавили деньги на платеж {0} с Parent ID {1}", currentItem.PayId, _parentPayId);



                                }
                                // _inStackingProcess is signaled only when note-in-payout marking
                                // is not already signaled.
                                if (!_markingNoteInPayout.WaitOne(0))
                                {
                                    _inStackingProcess.Set();
                                }
                                storedInPayout = false;

                                Logger.InfoFormat(
                                    "Всего получено: {0:n2}. Комиссия: {1:n2}. К оплате: {2:n2}", currentItem.TotalCashSum,
                                    currentItem.TotalCommSum, currentItem.TotalPaySum);
                                // When the current service is paid and is not the last one, the
                                // next index is clamped to the end of the list. Example: index 1
                                // of 3 looks at index 2. An unpaid fixed-price service with no
                                // user input sets repeat, so its payment is opened even when sum
                                // is 0.
                                if (currentItem.IsPaid && currentItem != ClientServiceManager.LastItem)
                                {
                                    var nextItemIndex = Math.Min(ClientServiceManager.CurrentIndex + 1,
                                        ClientServiceManager.ClientServices.Count - 1);
                                    var nextItem = ClientServiceManager.ClientServices[nextItemIndex];

                                    repeat = !nextItem.IsPaid && nextItem.IsFixedPrice &&
                                             nextItem.UserMoneyInput == 0;
                                }

                                OnBillAccepted(currentItem.PayInfo);

                                // Non-payout validators schedule OnPaymentAllowed after 1 s here.
                                // Payout validators schedule it in the finally block, after the
                                // queued lock is released.
                                if (IsPaymentAllowed)
                                {
                                    if (!Validator.IsPayout)
                                    {
                                        Run.OnBackgroundThread(OnPaymentAllowed, TimeSpan.FromSeconds(1),
                                            TaskCreationOptions.LongRunning, ThreadPriority.Highest);
                                    }
                                }
                                else
                                {
                                    OnPaymentProhibited();
                                }

                                // Zeroing denom records the bill row only once, even when its
                                // amount is split across several services.
                                denom = 0;
                                if (forEachCount > 2)
                                    break;
                                // A payment with ServiceId 0 is closed with PaymentStatusComplete
                                // as soon as it is credited, and the client service context is
                                // cleared.
                                if (currentItem.ServiceId == 0)
                                {
                                    SetPayCloseTime(currentItem);
                                    PaymentContextManager.ClosePayment(currentItem.PayId, PaymentStatusComplete,
                                        null, currentItem.PayCloseTime, null, currentItem);
                                    ClientServiceContext.Clear(true);
                                }

                                if (all == sum)
                                {
                                    forEachCount++;
                                }
                            }

                            // A fully credited bill leads to ValidatorOnMinPay; a remainder left
                            // by an early return or break does not.
                            if (sum == 0)
                            {
                                ValidatorOnMinPay();
                            }
                        }
                    }
                }
                finally
                {
                    // For payout validators, when the note was not stored in payout, its
                    // denomination routes to payout and marking is signaled, the handler waits up
                    // to WaitNoteStoredTimeout for the note to be stored.
                    if (Validator.IsPayout && !_storedInPayout && CheckDenomRoute((int)e.Denomination) && _markingNoteInPayout.WaitOne(0))
                    {
                        _waitNoteStoredEvent.Reset();
                        _waitNoteStoredEvent.WaitOne(WaitNoteStoredTimeout);
                    }

                    // The events are set before the queued lock is released, so the next bill
                    // handler starts with stacking allowed. UnsuccessfulTries is cleared so it is
                    // not reused for the next bill.
                    _markingNoteInPayout.WaitOne(_markingNoteInPayoutTimeout);
                    _waitNoteStoredEvent.Set();
                    billStackingAllowEvent.Set();
                    UnsuccessfulTries = null;
                    StackBillLocker.Exit();
                    if (Validator.IsPayout && IsPaymentAllowed)
                    {
                        Run.OnBackgroundThread(OnPaymentAllowed, TimeSpan.FromSeconds(1),
                            TaskCreationOptions.LongRunning, ThreadPriority.Highest);
                    }

                }

                // After the lock is released, the coin acceptor's maximum nominal is capped at the
                // cash still possible for a fixed-price service.
                if (ClientServiceManager.CurrentItem.IsFixedPrice && CoinAcceptorManager?.Device?.IsInitialized == true)
                    CoinAcceptorManager.Device.SetMaxNominal(ClientServiceManager.CurrentItem.MaxPossibleCash);
            }
        }


        #endregion
        
    }

    enum PaymentStatus
    {
        PsOK = 0,
        PsCancel = 1,
        PsError = 2
    }
}
