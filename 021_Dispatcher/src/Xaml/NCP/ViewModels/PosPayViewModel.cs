/*
 * Runs a card payment through a POS terminal for the services in the client's basket and reports
 * the outcome to the payment receiver and the UI. Initialize subscribes to terminal status events
 * and starts StartPay on a background thread. StartPay opens the terminal with retries, calls
 * Purchase with an optional server pre-confirm check on the card, stores the terminal's result
 * fields as payment parameters, calls Confirm on success, and then pays and closes the receipt
 * items. Status events update button state and the UI timer, while the back command and
 * Uninitialize abort the terminal from other threads. The shared flags _canceled, _inPurchase and
 * _isBackButtonPressed coordinate these threads, and Exit acts once to load the final or default
 * page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Controls.Commands;
using Dispatcher.Helpers;
using Interfaces;
using PaymentModules;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Client;
using Garvifen.BusinessObjects.DataKeys;
using Garvifen.BusinessObjects.PR;
using Polly;
using SettingsConfig;
using Utilities;
using Interfaces.ClientService;
using Interfaces.DB;
using Interfaces.DB.Enums;
using Interfaces.Modules;
using Interfaces.Network.Clients;
using Interfaces.PaymentReceiver;
using Interfaces.PosTerminal;
using Interfaces.PosTerminal.Enums;
using Interfaces.PosTerminal.Events;
using Interfaces.PosTerminal.Models;

namespace Dispatcher.Xaml.NCP.ViewModels
{
    public class PosPayViewModel : NcpBase, IInitializableModel, IUninitializableModel
    {
        /// <summary>
        /// Resolved lazily on first use through PaymentContextManager and used to insert payment
        /// parameters into the database.
        /// </summary>
        private IDBPaymentContext _paymentContextManager;
        protected IConnectionManager _connectionManager;
        private readonly IPosPaymentManager _posManager;
        private readonly IPaymentsReceiver _paymentsReceiver;
        private readonly IDBKioskData _dbKioskData;
        /// <summary>
        /// Last terminal status handled; volatile so the unlocked first check in
        /// PosManagerOnPaymentStateChanged reads the latest value.
        /// </summary>
        private volatile PosOperationStatus _currentState;
        private bool _paymentStarted;
        /// <summary>
        /// Set by Uninitialize and by the first Exit. StartPay checks it between steps, and Exit
        /// returns early once it is set, so Exit switches the page at most once.
        /// </summary>
        private bool _canceled;
        /// <summary>
        /// False until Purchase is about to start or the terminal failed to open; the back command
        /// is enabled only while it is true and no started status has been reported.
        /// </summary>
        private volatile bool _inPurchase;
        private decimal _payAmount;
        private decimal _commissionByPaySum;
        private decimal _paySumWithCommission;
        private IClientService _service;
        /// <summary>
        /// Static, so the resolved settings manager is shared by every instance of this view model.
        /// </summary>
        private static SettingsManager _storageManager;
        /// <summary>
        /// Cached across all instances once read; null means the kiosk property has not been read
        /// yet.
        /// </summary>
        private static bool? _sendCardExpDatePos;
        /// <summary>
        /// Set by GoBack. It makes StartPay report the purchase as failed and stops Uninitialize
        /// from aborting the terminal a second time.
        /// </summary>
        private bool _isBackButtonPressed;

        private IDBPaymentContext PaymentContextManager
        {
            get
            {
                return _paymentContextManager ?? (_paymentContextManager = DependencyManager.Resolve<IDBPaymentContext>());
            }
        }

        protected IConnectionManager ConnectionManager
        {
            get
            {
                return _connectionManager ?? (_connectionManager = DependencyManager.Resolve<IConnectionManager>());
            }
        }

        protected SettingsManager SettingsManager
        {
            get
            {
                return _storageManager ?? (_storageManager = DependencyManager.Resolve<SettingsManager>());
            }
        }

        /// <summary>
        /// False when any link of the settings chain is missing.
        /// </summary>
        protected bool IsPreConfirmValidationEnabled
        {
            get
            {
                return SettingsManager?.Settings?.DeviceSettings?.UsePreConfirmValidation ?? false;
            }
        }

        public bool SendCardExpDatePos
        {
            get
            {
                if (_sendCardExpDatePos.HasValue)
                {
                    return _sendCardExpDatePos.Value;
                }

                // Without kiosk data the answer is false but is not cached, so another instance
                // can still read the property.
                if (_dbKioskData == null)
                {
                    return false;
                }

                // Only the exact value "1" enables sending the expiry date; any other value,
                // including a missing one, disables it.
                _sendCardExpDatePos = _dbKioskData.GetKioskProperty(KioskPropertyKeys.SendCardExpDatePos) == "1";
                return _sendCardExpDatePos.Value;
            }
        }

        /// <summary>
        /// Static locks, so status handling and terminal operations are serialized across all
        /// instances of this view model.
        /// </summary>
        private static readonly object Locker = new object();
        private static readonly object OperationLocker = new object();
        /// <summary>
        /// Statuses meaning the terminal has not yet begun the payment; any other status marks
        /// PaymentStarted.
        /// </summary>
        private readonly List<PosOperationStatus> _notPaymentStartedStatuses = new List<PosOperationStatus>
        {
            PosOperationStatus.Idle,
            PosOperationStatus.BeforeStart
        };

        public PosPayViewModel()
        {
            _posManager = DependencyManager.Resolve<IPosPaymentManager>();
            _paymentsReceiver = DependencyManager.Resolve<IPaymentsReceiver>();
            _dbKioskData = DependencyManager.Resolve<IDBKioskData>();
            // Устанавливаем режим приема платежей 
            _paymentsReceiver.SetState(PrState.PosTerminal);

            // Back is allowed only after Purchase is reached and before the terminal reports a
            // started payment; UpdateButtonsState makes WPF re-evaluate this.
            GoBackCommand = new RelayCommand(o => GoBack(), o => !PaymentStarted && _inPurchase);
            // These totals are copied once for display; StartPay computes the purchase sums again
            // from its own copy of the services.
            PaySum = PageVM.ClientServiceManager.TotalPaySum;
            CommissionByPaySum = PageVM.ClientServiceManager.GroupedTotalCommSum;
            PaySumWithCommission = PageVM.ClientServiceManager.GroupedTotalPaySumWithCommission;
            Service = PageVM.ClientServiceManager.CurrentItem;
        }

        public IClientService Service
        {
            get { return _service; }
            set
            {
                _service = value;
                NotifyPropertyChanged("Service");
            }
        }

        public decimal PaySum
        {
            get { return _payAmount; }
            set
            {
                _payAmount = value;
                NotifyPropertyChanged("PaySum");
            }
        }

        public decimal CommissionByPaySum
        {
            get { return _commissionByPaySum; }
            set
            {
                _commissionByPaySum = value;
                NotifyPropertyChanged("CommissionByPaySum");
            }
        }

        public decimal PaySumWithCommission
        {
            get { return _paySumWithCommission; }
            set
            {
                _paySumWithCommission = value;
                NotifyPropertyChanged("PaySumWithCommission");
            }
        }

        public bool PaymentStarted
        {
            private get { return _paymentStarted; }
            set
            {
                _paymentStarted = value;
                NotifyPropertyChanged("PaymentStarted");
            }
        }

        private void GoBack()
        {
            // Shows a wait window and restarts the UI timer, then aborts the terminal on a
            // background thread so the UI thread is not blocked.
            UIDispatcher.ShowWaitWindow(2588);
            UIDispatcher.StartTimer(80);
            // The flag is set before Abort is queued, so when Purchase returns StartPay already
            // sees the back press.
            _isBackButtonPressed = true;
            Run.OnBackgroundThread(() =>
            {
                _posManager?.Abort();
            }, 2, ThreadPriority.Highest);
        }

        public RelayCommand GoBackCommand { get; }

        public void Initialize()
        {
            // PayMethod comes from the kiosk property when it is set; int.Parse throws on a
            // non-numeric value, which stops Initialize before StartPay runs.
            var payMethodStr = _dbKioskData.GetKioskProperty(KioskPropertyKeys.PosPayMethod);

            if (!string.IsNullOrEmpty(payMethodStr))
            {
                PageVM.ClientServiceContext.PayMethod = int.Parse(payMethodStr);
            }

            // The handler is attached before the payment thread starts, so no early terminal
            // status is missed.
            _posManager.PaymentStateChanged += PosManagerOnPaymentStateChanged;
            Run.OnBackgroundThread(StartPay, 2, ThreadPriority.Highest);
        }

        private void PosManagerOnPaymentStateChanged(object sender, PaymentStateEventArgs e)
        {
            // Double-checked: a repeated status is dropped without taking the lock and checked
            // again under it, so two threads cannot both handle the same change.
            if (_currentState == e.OperationStatus)
            {
                return;
            }

            lock (Locker)
            {
                if (_currentState == e.OperationStatus)
                {
                    return;
                }

                PageVM.Logger.InfoFormat($"Pos status changed to <{e.OperationStatus}>");
                _currentState = e.OperationStatus;
                UpdateButtonsState();
                // PaymentStarted is only ever switched on here. For example, Idle and then
                // BeforeStart leave it false, and the first other status sets it, disabling the
                // back command for the rest of the payment.
                if (!PaymentStarted && !_notPaymentStartedStatuses.Contains(_currentState))
                {
                    PaymentStarted = true;
                }
                // Every status change restarts the UI timer; on AfterComplete the timer is stopped
                // and a wait window is shown until Exit changes the page.
                UIDispatcher.StartTimer();
                // Если терминал завершил оперцию
                if (e.OperationStatus == PosOperationStatus.AfterComplete)
                {
                    UIDispatcher.StopTimer();
                    UIDispatcher.ShowWaitWindow(2123);
                }
            }
        }

        private void UpdateButtonsState()
        {
            // InvalidateRequerySuggested runs on the UI thread and makes WPF call CanExecute of
            // GoBackCommand again.
            Run.OnUiThread(this, CommandManager.InvalidateRequerySuggested);
        }

        private void StartPay()
        {
            // Keeps the back command disabled while the terminal is being opened.
            _inPurchase = false;
            PaymentOperationResult lastOperation = null;
            bool result = false;
            ICollection<IClientService> services = null;
            // payId identifies the whole payment in logs and is the key for the stored PAN and the
            // pre-confirm request; per-service parameters use each service's own pay id.
            var payId = NcpBase.ClientService.GetPayId();

            try
            {
                ModuleContext.PaymentsReceiver.OpenAllCurrentItems();

                PageVM.Logger.Info($"PayId = {payId}. Начинаем оплату через POS терминал.");

                // Works on an array copy so later changes to the manager's list do not affect this
                // payment; with an empty list the copy is null.
                services = CopyClientServices(PageVM.ClientServiceManager.ClientServices);

                if (_canceled)
                {
                    return;
                }

                // Only one thread at a time can drive the terminal, from Open until the receipt
                // items are closed.
                lock (OperationLocker)
                {
                    // Ожидаем подключение к терминалу. 
                    var isTerminalOpened = Policy.HandleResult<bool>(isOpened => !isOpened)
                        .WaitAndRetry(new[] { TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(15), TimeSpan.FromSeconds(30) },
                            (isOpened, timespan) =>
                            {
                                // Called after each failed Open. Open is retried while it returns
                                // false, waiting 5, 15 and then 30 seconds, so there are up to
                                // four attempts over about 50 seconds before the last result is
                                // final.
                                if (!isOpened.Result)
                                {
                                    PageVM.Logger.Info($"Открытие POS терминала не удалось. Повторная попытка через: {timespan.TotalSeconds} секунд.");
                                }
                            }).Execute(() => _posManager.Open(true, false));

                    // A cancel during the retries ends here without Purchase; finally still calls
                    // Exit, which returns at once because _canceled is set.
                    if (_canceled)
                    {
                        return;
                    }

                    if (!isTerminalOpened)
                    {
                        // Builds a failed result with response code "2003", so the rest of the
                        // method and Exit handle a terminal that never opened like a failed
                        // purchase.
                        lastOperation = new PaymentOperationResult(false, new Interfaces.PosTerminal.Models.PaymentInfo());
                        lastOperation.Data.ResponseCode = "2003";
                        lastOperation.Result = false;
                    }
                    else
                    {
                        // Платежи, включенные в платеж
                        decimal inputSum = services.Sum(x => x.UserMoneyInput ?? 0);
                        // Input (null counted as 0) and commission are summed separately over the
                        // copied services. For example, inputs 100 and 50 with commissions 2 and 1
                        // pass 150 and 3 to Purchase.
                        decimal comissionSum = services.Sum(x => x.CommissionByPaySum);
                        // PosMerchantId must be a number from 0 to 255; any other value makes
                        // byte.Parse throw, and the catch below ends the payment.
                        var posMerchantId = byte.Parse(PageVM.ClientServiceContext.AllVariables.ValueFor<string>("PosMerchantId"));
                        // From here the back command can be enabled until the terminal reports a
                        // started status.
                        _inPurchase = true;
                        OutPosValidateArgs preConfirmResult = null;
                        lastOperation = _posManager.Purchase(inputSum, comissionSum, posMerchantId, preconfirmInfo =>
                        {
                            // The callback always returns true. It skips the check when validation
                            // is off or the terminal gave no PAN, and on a failed server check it
                            // aborts the terminal instead of returning false.
                            if (!IsPreConfirmValidationEnabled || string.IsNullOrEmpty(preconfirmInfo?.Pan))
                            {
                                return true;
                            }
                            // The PAN is stored under the whole payment's id before the server
                            // check, so it is kept even when validation fails.
                            PaymentContextManager.InsertPaymentParam(payId, "pan", preconfirmInfo?.Pan);
                            preConfirmResult = PreConfirm(payId, services, preconfirmInfo);
                            if (preConfirmResult?.Result == false)
                            {
                                PageVM.Logger.Info($"PayId = {payId}. PreConfirmValidate не пройдено, операцію буде скасовано. (Error:{preConfirmResult.Error}. ErrorDislplayMessage:{preConfirmResult.ErrorDislplayMessage}.)");
                                _posManager.Abort();
                            }

                            return true;
                        });

                        // Если по результату PreConfirmValidate вернулась ошибка - перезаписываем текст ошибки для класса
                        if (preConfirmResult?.Result == false && lastOperation != null)
                        {
                            // A failed pre-confirm replaces the terminal's message with the
                            // server's display message, which Exit then shows.
                            lastOperation.Result = false;
                            lastOperation.Data.ErrorDescription = lastOperation.DisplayMessage = preConfirmResult.ErrorDislplayMessage;
                        }
                    }

                    // Also reached after a failed Open, so the back command can become available
                    // in that case too.
                    _inPurchase = true;

                    // A purchase without a transaction RRN counts as failed, whatever the terminal
                    // reported.
                    if (string.IsNullOrEmpty(lastOperation.Data.TransactionRrn))
                    {
                        PageVM.Logger.Error($"PayId = {payId}. Purchase через POS терминал неуспешен. Не получен RRN платежа");
                        lastOperation.Result = false;
                    }

                    PageVM.Logger.Info($"PayId = {payId}. Purchase через POS терминал. Результат = {lastOperation.Result}.");

                    // Если кликнули отменить, то формируем ответ как неудачный
                    if (_isBackButtonPressed)
                    {
                        // result is still false here because only Confirm sets it, so a back press
                        // turns this purchase into a failure with response code "1001" and keeps
                        // the terminal data.
                        lastOperation.Data.ResponseCode = "1001";
                        lastOperation = new PaymentOperationResult(result, lastOperation.Data);
                    }

                    // Подготавливаем данные под формат ожидаемый сервером
                    PreparePaymentInfo(lastOperation.Data);

                    // Проставляем переменные для Purchase и сохраняем в БД
                    if (lastOperation.Data != null)
                    {
                        // Parameters are not stored when the RRN equals the text of int.MinValue.
                        if (lastOperation.Data.TransactionRrn != int.MinValue.ToString())
                        {
                            // кладём в каждую из услуг в чеке результат проведения
                            foreach (var service in services)
                            {
                                // Every service on the receipt gets the same terminal fields, both
                                // as dynamic variables and as database parameters under its own
                                // pay id.
                                foreach (var paramKey in PosDataKeys.PaymentInfoKeys.Where(PaymentInfoKeysFilter))
                                {
                                    service.Variables.Add(new Variable(paramKey, lastOperation.Data.Value(paramKey), VariableType.Dynamic));
                                    PaymentContextManager.InsertPaymentParam(service.GetPayId(), paramKey, lastOperation.Data.Value(paramKey));
                                }
                            }
                        }
                    }

                    // Confirm is sent only when the purchase succeeded, nothing cancelled it, and
                    // the service manager is not back in its default state.
                    if (OperationResult(lastOperation) && !_canceled)
                    {
                        /* Если Purchase был успешен
                         * - выполняем Confirm
                         * - регистрация одной платежки по нескольким услугам
                         * */
                        lastOperation = _posManager.Confirm(lastOperation.Data);
                        PageVM.Logger.Info($"PayId = {payId}. Confirm через POS терминал. Результат = {lastOperation.Result}.");
                        result = lastOperation.Result;
                        // Проставляем переменные для Confirm и сохраняем в БД
                        foreach (var service in services)
                        {
                            // Only services without a TransactionRrn variable get the confirm
                            // fields, and empty values are skipped.
                            if (!service.Variables.Any(x => x.Name == "TransactionRrn"))
                            {
                                foreach (var paramKey in PosDataKeys.PaymentInfoKeys.Where(PaymentInfoKeysFilter))
                                {
                                    var outputValue = lastOperation.Data.Value(paramKey);
                                    if (!string.IsNullOrEmpty(outputValue))
                                    {
                                        service.Variables.Add(new Variable(paramKey, outputValue, VariableType.Dynamic));
                                        PaymentContextManager.InsertPaymentParam(service.GetPayId(), paramKey, outputValue);
                                    }
                                }
                            }

                            // PaymentInfoKeysFilter excludes OperationResult, so it is written
                            // only here, once per service, with the Confirm result.
                            PaymentContextManager.InsertPaymentParam(service.GetPayId(), "OperationResult", result.ToString());
                        }
                    }

                    // Also runs on failure: items are paid and closed with result false, so the
                    // payment receiver records the outcome either way.
                    ModuleContext.PaymentsReceiver.PayAllCurrentItems(result, services);
                    ModuleContext.PaymentsReceiver.CloseAllCurrentItems(services, false, result);
                }
            }
            catch (Exception exception)
            {
                // The method returns after logging, but finally still calls Exit with the result
                // so far, which is false unless Confirm had already succeeded.
                PageVM.Logger.Error(exception.Message, exception);
                return;
            }
            finally
            {
                Exit(lastOperation, result, payId, services);
            }
        }

        private bool OperationResult(PaymentOperationResult operation)
        {
            // All three conditions are needed; for example, a successful purchase followed by a
            // cancel from Uninitialize gives false.
            return operation.Result && !_canceled && !PageVM.ClientServiceManager.IsDefaultState;
        }

        private void Exit(
            PaymentOperationResult lastOperation,
            bool result,
            long payId,
            ICollection<IClientService> clientServices)
        {
            // Exit acts once. The first call sets _canceled, and a page already left through
            // Uninitialize is not changed again.
            if (_canceled)
            {
                return;
            }

            _canceled = true;

            if (result)
            {
                PageVM.Logger.Info($" PayId = {payId}. Оплата через POS терминал прошла успешно.");
                UIDispatcher.LoadFinalPage(clientServices);
            }
            else
            {
                PageVM.Logger.Info($"PayId = {payId} POS ошибка: {lastOperation?.Data?.ErrorDescription}");
                UIDispatcher.LoadDefaultPage();

                // Shows the operation's display text when there is one; otherwise
                // ShowInfoMessageBox gets ResponseCodeUid, or 2008 when there is no operation.
                if (!string.IsNullOrEmpty(lastOperation?.DisplayMessage))
                {
                    UIDispatcher.ShowInfoMessageBox(lastOperation?.DisplayMessage, 30, true, true, false);
                }
                else
                {
                    UIDispatcher.ShowInfoMessageBox(lastOperation?.ResponseCodeUid ?? 2008, 30, true, false);
                }
            }
        }

        /// <summary>
        /// Валидация оплаты на сервере с переданной информацией по карте.
        /// </summary>
        private OutPosValidateArgs PreConfirm(long payId, ICollection<IClientService> services, PreConfirmInfo preConfirmInfo)
        {
            // Starts as a failed result, which is returned when the info is missing, the call
            // throws or the server returns null; any of these makes the purchase callback abort
            // the terminal.
            OutPosValidateArgs result = new OutPosValidateArgs() { Result = false };

            if (preConfirmInfo == null)
            {
                PageVM.Logger.Warn("PreConfirmInfo пусте валівдація неможлива.");
                return result;
            }
            try
            {
                // The request carries the current service's id and the ids of every service in
                // this payment.
                var inPreConfirmValidate = GetPosValidateArgs(
                    payId,
                    NcpBase.ClientService.ServiceId,
                    services.Select(x => x.ServiceId).ToArray(),
                    preConfirmInfo);

                OutPosValidateArgs outResult = null;
                // Запуск пре-конфирм проверки
                using (IPosValidateService posValidateService = ConnectionManager.PosValidateService)
                {
                    // The using block disposes the validate service after each request.
                    outResult = posValidateService.PosValidateZipRequest(inPreConfirmValidate);
                }
                return outResult ?? result;
            }
            catch (Exception e)
            {
                PageVM.Logger.Error(e);
            }

            return result;
        }

        private static ICollection<IClientService> CopyClientServices(ICollection<IClientService> clientServices)
        {
            // Returns null rather than an empty array.
            if (clientServices.Count <= 0)
            {
                return null;
            }

            var clone = new IClientService[clientServices.Count];
            clientServices.CopyTo(clone, 0);

            return clone;
        }

        private InPosValidateArgs GetPosValidateArgs(long payId, int serviceId, int[] serIds, PreConfirmInfo preConfirmInfo)
        {
            // Copies the terminal's card data into the server request; the expiry date is included
            // only when SendCardExpDatePos is on.
            return new InPosValidateArgs
            {
                PayId = payId,
                ServiceId = serviceId,
                ServicesIds = serIds,
                Pan = preConfirmInfo.Pan,
                CardHolderName = preConfirmInfo.CardHolderName,
                CurrencyCode = preConfirmInfo.CurrencyCode,
                ExpDate = SendCardExpDatePos ? preConfirmInfo.ExpDate : null,
                Amount = preConfirmInfo.Amount,
                InvoiceNum = preConfirmInfo.InvoiceNum,
                IssuerName = preConfirmInfo.IssuerName,
                PosMerchantId = preConfirmInfo.PosMerchantId,
                PosSerial = preConfirmInfo.PosSerial,
                PosTerminalId = preConfirmInfo.PosTerminalId,
                ResponseCode = preConfirmInfo.ResponseCode,
                ResultCode = preConfirmInfo.ResultCode,
                TransactionRrn = preConfirmInfo.TransactionRrn
            };
        }

        public void Uninitialize()
        {
            // Runs off the UI thread. It marks the payment cancelled so StartPay and Exit stop,
            // aborts the terminal unless GoBack already did, detaches the status handler, disposes
            // the manager and returns the payment receiver to DebugOnly.
            Run.OnBackgroundThread(() =>
            {
                _canceled = true;

                if (!_isBackButtonPressed)
                {
                    _posManager?.Abort();
                }

                _posManager.PaymentStateChanged -= PosManagerOnPaymentStateChanged;

                _posManager?.Dispose();

                if (_posManager != null)
                {
                    _posManager.PaymentStateChanged -= PosManagerOnPaymentStateChanged;
                }

                // Reverses the PosTerminal state set in the constructor.
                _paymentsReceiver.SetState(PrState.DebugOnly);
            }, 2, ThreadPriority.Normal);
        }

        /// <summary>
        /// Подготавливаем данные под формат ожидаемый сервером
        /// </summary>
        protected void PreparePaymentInfo(Interfaces.PosTerminal.Models.PaymentInfo operation)
        {
            // Clears ExpDate on the terminal data itself before it is stored, so when sending is
            // off the value never reaches the payment parameters.
            if (!SendCardExpDatePos)
            {
                operation.ExpDate = null;
            }
        }

        public bool PaymentInfoKeysFilter(string key)
        {
            // Used to filter PosDataKeys.PaymentInfoKeys: OperationResult is always excluded, and
            // ExpDate is excluded when sending the expiry date is off.
            if (key == "OperationResult")
            {
                return false;
            }

            if (!SendCardExpDatePos && key == "ExpDate")
            {
                return false;
            }

            return true;
        }
    }
}
