/*
 * Manages the payout side of the bill validator. It decides which denominations go to payout
 * channels and which go to the stacker, refreshes the bills available for dispensing with a retry
 * policy, and reinitializes the validator at most once per five minutes. Payout records are
 * opened, closed and sent through the context managers and the payout sender, and all recycled
 * bills can be emptied into the stacker. Printer handlers turn state and error flags into log
 * lines, event log records and the printer failure flag. Validator handlers manage cassette
 * records and idle processing, using wait handles to coordinate work across UI and background
 * threads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SQLite;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using Garvifen.BusinessObjects;
using Interfaces;
using Interfaces.CashValidator;
using Interfaces.CashValidator.Enums;
using Interfaces.CashValidator.Events;
using Interfaces.ClientService;
using Interfaces.DB;
using Interfaces.DB.Enums;
using Interfaces.Event;
using Interfaces.Exceptions;
using Interfaces.Language;
using Interfaces.Modules;
using Interfaces.PaymentReceiver;
using Interfaces.Printers;
using Interfaces.Printers.Enum;
using Interfaces.UI;
using log4net;
using Garvifen.BusinessObjects.Client;
using Garvifen.BusinessObjects.Payments;
using Garvifen.BusinessObjects.Payouts;
using Garvifen.BusinessObjects.PR;
using Garvifen.TerminalServer.PaymentsService;
using PaymentModules;
using PaymentsSender;
using PaymentsSender.Senders;
using Polly;
using SettingsConfig;
using Utilities;
using Utilities.ExtensionHelpers;
using Extensions = PaymentModules.Extensions;
using PrinterErrorType = Interfaces.Printers.Enum.ErrorType;

namespace Garvifen.Terminal.Modules
{
    /// <summary>
    /// Представляет собственно интерфейс модуля приёма денег
    /// </summary>
    internal partial class PaymentsReceiver : IPaymentsReceiver, INotifyPropertyChanged, IInitializable
    {
        /// <summary>
        /// Поход до таблицы банкнот и установка состояния ПУ (вкл/откл банкнотоприемник/выдача на каждую банкнота) 
        /// </summary>
        public void SetBillsRouting()
        {
            // Any exception is logged and swallowed, so the device keeps whatever routing it
            // already had.
            try
            {
                // Only a payout-capable validator has per-denomination routing to set.
                if (!Validator.IsPayout) 
                    return;

                // The table maps each denomination to true when it should go to payout. When no
                // entry is true, the method returns before enabling payout, so device routing is
                // left untouched.
                var banknoteRouting = BillsManager.GetBanknoteRouting();
                if (!banknoteRouting.Any(x => x.Value))
                    return;
                // Payout is enabled and the counts are refreshed first, because the channel
                // allocation below reads PayoutAvailableBills.
                Validator.EnablePayout();
                UpdatePayoutAvailableBills();
                // Counts the channels still free. A channel is consumed for each denomination that
                // keeps one, and the count may go below zero.
                var emptyChanelsCount = Validator.PayoutChannels;

                // Reverse() copies the keys before the loop runs, so writing a value inside the
                // loop does not disturb it. Example with 3 channels and keys iterated as 200, 100,
                // 50, 20: 200 holds bills, leaving 2; 100 and 50 are routed true, leaving 0; 20 is
                // routed true but has no channel left, so it becomes false.
                foreach (var banknoteDenomination in banknoteRouting.Keys.Reverse())
                {
                    // A denomination that already holds bills takes a channel whatever its
                    // configured flag is; the flag itself stays as configured.
                    if (PayoutAvailableBills.TryGetValue(banknoteDenomination, out var count) && count > 0)
                    {
                        emptyChanelsCount--;
                    }
                    else if (emptyChanelsCount > 0 && banknoteRouting[banknoteDenomination])
                    {
                        emptyChanelsCount--;
                    }
                    else
                    {
                        // A denomination with no bills and no free channel, or one configured for
                        // the stacker, ends up routed to the stacker.
                        banknoteRouting[banknoteDenomination] = false;
                    }
                }

                // Each denomination is read back from the device, and only a changed value is
                // written. Each write has its own try block, so a failure on one denomination does
                // not stop the others.
                foreach (var kvp in banknoteRouting.Reverse())
                {
                    try
                    {
                        if (Validator.GetRouting(kvp.Key) != kvp.Value)
                        {
                            Validator.SetRouting(kvp.Key, kvp.Value);
                            Logger.Info(
                                $"Збережно номінал {kvp.Key} - {(kvp.Value ? "in payout" : "in stacker")}");
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Error(
                            $"Помилка при збереженні номіналу {kvp.Key} - {(kvp.Value ? "in payout" : "in stacker")}",
                            e);
                    }
                }

            }
            catch (Exception ex)
            {
                Logger.Error("Помилка під час встановлення місця зберігання банкнот");
                Logger.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Enables payout and then writes false for every denomination in the routing table,
        /// sending all bills to the stacker. Errors are logged and swallowed.
        /// </summary>
        public void DisableBillsRouting()
        {
            try
            {
                if (Validator.IsPayout)
                {
                    BillsManager.GetBanknoteRouting();
                    Validator.EnablePayout();
                    foreach (var kvp in BillsManager.GetBanknoteRouting())
                    {
                        Validator.GetRouting(kvp.Key);
                        Validator.SetRouting(kvp.Key, false);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Помилка під час встановлення місця зберігання банкнот");
                Logger.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Refreshes PayoutAvailableBills and CanPayout from the device.
        /// </summary>
        public void UpdatePayoutAvailableBills()
        {
            Dictionary<int, int> payoutAvailableBills;
            try
            {
                // Returns when there is no validator, when it cannot pay out, or when
                // IsReceivingMoney is anything other than false.
                if (Validator?.IsPayout != true || Validator?.IsReceivingMoney != false)
                    return;

                payoutAvailableBills = new Dictionary<int, int>();

                // The policy retries while the attempt returns false: first with no delay, then
                // after 5 seconds, so there are at most three attempts. If every attempt fails,
                // false is simply returned and nothing is thrown.
                Policy
                    .HandleResult<bool>(x => !x)
                    .WaitAndRetry(new[]
                        {
                            TimeSpan.FromSeconds(0),
                            TimeSpan.FromSeconds(5),
                        },
                        (exception, timeSpan, retryCount, context) =>
                        {
                            Logger.Warn(
                                $"Повторна спроба {nameof(UpdatePayoutAvailableBills)} #{retryCount}. Затримка: {timeSpan.TotalSeconds} секунд.");
                        })
                    .Execute(() =>
                    {
                        bool result;
                        try
                        {
                            // CanPayout becomes true whenever the value returned by
                            // GetPayoutAvailableBills is not zero.
                            CanPayout = GetPayoutAvailableBills(out payoutAvailableBills) != decimal.Zero;
                            PayoutAvailableBills = payoutAvailableBills;
                            result = true;
                        }
                        catch (Exception e)
                        {
                            // An exception inside an attempt becomes a false result, so the policy
                            // retries instead of letting the exception escape.
                            Logger.Error(e.Message);
                            result = false;
                        }

                        return result;
                    });

                // If every attempt threw, the captured local still holds whatever it last held:
                // the empty dictionary created above, unless an attempt had already written to it.
                PayoutAvailableBills = payoutAvailableBills;
            }
            catch (ValidatorException ex)
            {
                // A validator-level error starts a reinitialization, which is itself rate-limited
                // and guarded against concurrent calls.
                Logger.Error((ex.Message ?? ""), ex);
                ValidatorReInitialization();
            }
            catch (Exception ex)
            {
                Logger.Error((ex.Message ?? ""), ex);
                CanPayout = true;
            }
        }

        /// <summary>
        /// Реініціалізація купюрника
        /// </summary>
        public void ValidatorReInitialization()
        {
            // WaitOne(0) does not block, so a second concurrent call returns at once, as does any
            // call before initialization.
            if (!IsInitialized || !_validatorReInitializationLock.WaitOne(0))
                return;
            var reInitialized = false;
            try
            {
                // This is the five-minute rate limit. If the last reinitialization was at 14:00:00
                // and it is now 14:03, the method returns. The finally block still runs, so the
                // lock is released and the unavailable message may appear.
                if (_lastValidatorReInitialization.AddMinutes(5) > DateTime.Now)
                {
                    Logger.Info(
                        $"Час від моменту останньої реінііціалізації купюприймача менше 5 хв тому ({_lastValidatorReInitialization:HH:mm:ss}).");
                    return;
                }

                Logger.Info("Реінііціалізація купюприймача.");

                // The validation window is opened and later closed on the UI thread, and only when
                // the user is away from the start or default page.
                Run.OnUiThread(null, () =>
                {
                    if (!UIManager.IsStartOrDefaultPage)
                    {
                        UIManager.ShowValidationWindow();
                    }
                });

                reInitialized = Validator.ReInitialization();

                Run.OnUiThread(null, () =>
                {
                    if (!UIManager.IsStartOrDefaultPage)
                    {
                        UIManager.CloseDialog();
                    }
                });

                Logger.Info("Реінііціалізація купюприймача завершена.");

                // The timestamp is updated after ReInitialization returns, even when it returned
                // false. It is not updated if an exception is thrown.
                _lastValidatorReInitialization = DateTime.Now;
            }
            finally
            {
                // After a failed, throwing or rate-skipped reinitialization, a user away from the
                // start page sees translated text 1912, with the given fallback.
                if (!reInitialized &&
                    !UIManager.IsStartOrDefaultPage)
                {
                    UIManager.ShowInfoMessageBoxWithTryTranslate(
                        LanguageContext.Translate(1912.ToString(), "Вибачте, послуга тимчасово недоступна."));
                }

                // Releases the lock on every path, including the early return.
                _validatorReInitializationLock.Set();
            }
        }

        #region Управление Платежем

        /// <summary>
        /// Открывает выплату.
        /// </summary>
        public void OpenPayout()
        {
            OpenPayout(ClientServiceManager.CurrentItem);
        }

        /// <summary>
        /// Открывает выплату.
        /// </summary>
        public void OpenPayout(IClientService service)
        {
            var terminalId = Certificates.GetTerminalID();

            // PayoutId is taken from the pay id only when none is assigned yet. The status moves
            // from NotInitialized to Initialized and is otherwise left unchanged.
            var payId = Extensions.GetPayId(service);
            if (service.PayoutId == 0)
                service.PayoutId = payId;

            if (service.PayoutStatusCode == PayoutStatusCodes.NotInitialized)
                service.PayoutStatusCode = PayoutStatusCodes.Initialized;

            try
            {
                // A null transaction means there is nothing to commit, and the method returns
                // without logging.
                _transaction = PayoutContextManager.OpenPayout(service);
                if (_transaction == null)
                    return;

                _transaction.Commit();
                _transaction = null;
                Logger.Info($"Ініційовано видачу #{service.PayoutId}. Статус = {service.PayoutStatusCode}");
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
                // The pending transaction is rolled back. A new Exception carrying only the
                // message is thrown, so the original type and stack trace are not passed on.
                _transaction?.Rollback();
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Закрывает выплату.
        /// </summary>
        public void ClosePayout()
        {
            ClosePayout(ClientServiceManager.CurrentItem);
        }

        /// <summary>
        /// Закрывает выплату.
        /// </summary>
        public void ClosePayout(IClientService service)
        {
            // The status becomes Completed when the dispensed amount equals the total and Error
            // otherwise. For example, total 500 with 400 dispensed gives Error, even if a status
            // was already set.
            if (service.DispensedAmount == service.TotalPaySum &&
                service.PayoutStatusCode != PayoutStatusCodes.Completed)
            {
                service.PayoutStatusCode = PayoutStatusCodes.Completed;
            }

            if (service.DispensedAmount != service.TotalPaySum)
                service.PayoutStatusCode = PayoutStatusCodes.Error;

            Logger.InfoFormat(
                $"Закриття видачі. До видачі: {service.TotalPaySum:n2}. Всього видано: {service.DispensedAmount:n2}. Статус {service.PayoutStatusCode}.");
            // Payout properties and payment properties are saved before the payout record is
            // closed.
            PayoutContextManager.AddPayoutPproperties(service.PayoutId, service.AccNumProperties);
            PaymentContextManager.UpdatePaymentProps(CurrentItem);

            // The status is passed to the context manager as its integer code.
            PayoutContextManager.ClosePayout(service.PayoutId, (int) service.PayoutStatusCode);

            Logger.InfoFormat($"Видача #{service.PayoutId} закрита.");
        }

        /// <summary>
        /// Осуществляет отправку выдачи.
        /// </summary>
        public bool DeliverCurrentPayout(IClientService variable)
        {
            // Any exception, including from opening or disposing the payments service, makes the
            // method return false.
            try
            {
                using (var paymentsService = ConnectionManager.PaymentsService)
                {
                    // The payout sender is used through its IConcreteSender<Payout, long>
                    // interface, keyed by PayoutId.
                    IConcreteSender<Payout, long> sender = _payoutSender;
                    var payout = sender.GetItemToSend(variable.PayoutId);
                    if (payout == null)
                        return false;

                    // The close time is stamped in UTC just before sending, not when the payout
                    // was closed locally.
                    payout.TimeClosed = DateTime.UtcNow;

                    return sender.SendItem(payout, paymentsService);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// Перемещает все купюры из пэйаута в стекер.
        /// </summary>
        public bool MoveAllBillsFromPayoutToStacker(out string error,
            PrState prState = PrState.PreparationPayout)
        {
            // The requested module state is set only after the empty command has been sent to the
            // validator.
            return MoveAllBillsFromPayoutToStackerInternal(() =>
            {
                SetState(prState);
            }, out error);
        }

        /// <summary>
        /// Steps run in order: clear the last operation data, enable payout, issue SmartEmpty,
        /// raise the cashbox payout operation flag, run the callback, then block in
        /// WaitFloatingEmptyCass. Returns true once the wait ends, or false with a message on any
        /// exception.
        /// </summary>
        private bool MoveAllBillsFromPayoutToStackerInternal(Action successSendCommand, out string error)
        {
            error = string.Empty;
            try
            {
                LastCashboxPayoutOperationData.Clear();
                Validator.EnablePayout();
                Validator.SmartEmpty();

                Logger.Info("Почали переміщення всіх банкнот з модулю видачі в в стекер.");

                // The cashbox payout operation is marked in the error flags before the wait
                // starts.
                SetErrorType(PR_ERROR_TYPE.CashBoxPayoutOperation, true);

                successSendCommand?.Invoke();

                WaitFloatingEmptyCass();

                // The event is reset after the wait, so the next move starts with it unsignaled.
                _moveAllBillsFromPayoutToStackerEvent.Reset();

                return true;
            }
            catch (Exception ex)
            {
                error = "Проведення повної інкасації неможливе.";
                Logger.Error(error + " " + ex.Message, ex);

                return false;
            }
        }
        #endregion

        #region Обработчики событий устройств

        /// <summary>
        /// Вызывается при смене статуса принтера
        /// </summary>
        private void PrinterOnStateChanged(object sender, EventArgs e)
        {
            IPrinter printer = sender as IPrinter;
            if (printer == null) return;

            // None and NotReady raise PrinterFailure unless WorkWithoutPrinter is set, and Ready
            // always clears it. Any other state returns without logging.
            switch (printer.PrinterState)
            {
                case PrinterState.None:
                    Logger.Info("Состояние принтер не определено");
                    if (!WorkWithoutPrinter) SetErrorType(PR_ERROR_TYPE.PrinterFailure, true);

                    EventManager.AddToEventLog(EventSource.Payout, EventCode.PrinterNotInitialized);
                    break;
                case PrinterState.Ready:
                    Logger.Info("Принтер готов к печати");
                    SetErrorType(PR_ERROR_TYPE.PrinterFailure, false);
                    EventManager.AddToEventLog(EventSource.Payout, EventCode.PrinterReady);
                    break;
                case PrinterState.NotReady:
                    Logger.Info("Принтер не готов к печати");
                    if (!WorkWithoutPrinter) SetErrorType(PR_ERROR_TYPE.PrinterFailure, true);

                    // Cover and paper flags are checked separately, so one NotReady change can log
                    // several events.
                    if (printer.CoverState == CoverState.Open)
                    {
                        EventManager.AddToEventLog(EventSource.Payout, EventCode.PrinterCoverOpened);
                    }
                    if ((printer.PaperSensorState & PaperSensorState.NoPaper) > 0)
                    {
                        EventManager.AddToEventLog(EventSource.Payout, EventCode.PrinterPaperLow);
                    }
                    // Each error bit is tested on its own. For example, an ErrorType holding both
                    // CutterMechanicalError and HeadOverheat logs two events.
                    if (printer.ErrorType != PrinterErrorType.None)
                    {
                        if ((printer.ErrorType & PrinterErrorType.CutterMechanicalError) > 0)
                            EventManager.AddToEventLog(EventSource.Payout, EventCode.PrinterCutterMechanicalError);
                        if ((printer.ErrorType & PrinterErrorType.UnrecoverableError) > 0)
                            EventManager.AddToEventLog(EventSource.Payout, EventCode.PrinterUnrecoverableError);
                        if ((printer.ErrorType & PrinterErrorType.AutoRecoverableError) > 0)
                            EventManager.AddToEventLog(EventSource.Payout,
                                EventCode.PrinterAutoRecoverableError);
                        if ((printer.ErrorType & PrinterErrorType.HeadOverheat) > 0)
                            EventManager.AddToEventLog(EventSource.Payout, EventCode.PrinterHeadOverheat);
                    }
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Вызывается при смене статуса датчика бумаги в принтере
        /// </summary>
        private void PrinterOnPaperSensorStateChanged(object sender, EventArgs e)
        {
            IPrinter printer = sender as IPrinter;
            if (printer == null)
                return;

            // The three paper flags are independent bits, so a single change can produce more than
            // one log line.
            if ((printer.PaperSensorState & PaperSensorState.PaperInPresenter) > 0)
            {
                Logger.Info("Бумага в презентере");
            }

            if ((printer.PaperSensorState & PaperSensorState.NoPaper) > 0)
            {
                Logger.Info("Закончилась бумага");
            }

            if ((printer.PaperSensorState & PaperSensorState.LowPaper) > 0)
            {
                Logger.Info("Заканчивается бумага");
            }
        }

        private void PrinterOnPaperFeed(object sender, EventArgs e)
        {
            Logger.Info("Подача бумаги");
        }

        /// <summary>
        /// Вызывается в случае Ошибки в принтере.
        /// </summary>
        private void PrinterOnError(object sender, EventArgs e)
        {
            IPrinter printer = sender as IPrinter;
            if (printer == null)
                return;

            // The error type is logged as a two-digit hex byte together with its description.
            Logger.InfoFormat("Ошибка принтера. Тип ошибки: 0x{0:X2} ({1})",
                Convert.ToByte(printer.ErrorType),
                printer.ErrorTypeDescription);
            EventManager.AddToEventLog(EventSource.Payout, EventCode.PrinterErrorOccured,
                printer.ErrorTypeDescription);
            // PrinterFailure is raised on every printer error unless the terminal is set to work
            // without a printer.
            if (!WorkWithoutPrinter) SetErrorType(PR_ERROR_TYPE.PrinterFailure, true);
        }

        /// <summary>
        /// Вызывается при смене статуса крышки
        /// </summary>
        private void PrinterOnCoverStateChanged(object sender, EventArgs e)
        {
            IPrinter printer = sender as IPrinter;
            if (printer == null) return;

            switch (printer.CoverState)
            {
                case CoverState.Close:
                    Logger.Info("Крышка принтера закрыта");
                    break;
                case CoverState.Open:
                    Logger.Info("Крышка принтера открыта");
                    break;
                default:
                    break;
            }
        }
        #endregion
        #region Валидатор
        private int WaitNoteStoredTimeout
        {
            get
            {
                // Read once from the kiosk properties with 4000 as the fallback, then cached. It
                // is used as a WaitOne timeout, which is in milliseconds.
                return _waitNoteStoredTimeout ?? (_waitNoteStoredTimeout =
                           KioskData.GetKioskProperty(KioskPropertyKeys.WaitNoteStoredTimeout).GetValueOrDefault(4000))
                    .GetValueOrDefault();
            }
        }

        private bool HaltPayoutIfDispansedEqual
        {
            get
            {
                // True unless the property is exactly "0", so a missing value also gives true.
                // Cached after the first read.
                return _haltPayoutIfDispansedEqual ??
                       (_haltPayoutIfDispansedEqual =
                           KioskData.GetKioskProperty(KioskPropertyKeys.HaltPayoutIfDispensedEqual) != "0").Value;
            }
        }

        /// <summary>
        /// The routing table is loaded on first use and cached, so later changes to the table are
        /// not seen here.
        /// </summary>
        private Dictionary<int, bool> BanknoteRouting => _banknoteRouting ??
                                                        (_banknoteRouting = BillsManager.GetBanknoteRouting());

        public decimal? CurrentDenomination
        {
            get => currentDenomination;
            private set
            {
                // PropertyChanged is raised only when the value actually changes.
                if (currentDenomination == value) return;
                currentDenomination = value;
                OnPropertyChanged(nameof(CurrentDenomination));
            }
        }

        private bool SaveReturnBillHistory
        {
            // Unlike the halt flag, this is true only when the property is exactly "1". Cached
            // after the first read.
            get { return _saveReturnBillHistory ?? (_saveReturnBillHistory = KioskData.GetKioskProperty(KioskPropertyKeys.SaveReturnBillHistory) == "1").Value; }
        }

        private int CasetteCapacity
        {
            get
            {
                // Not cached: each read queries the kiosk property. A non-numeric property falls
                // back to the settings value, and then to 1000 when that is not positive. For
                // example, "abc" with a setting of 0 gives 1000.
                int capacity;
                if (int.TryParse(KioskData.GetKioskProperty(KioskPropertyKeys.CassetteCapacity), out capacity))
                    return capacity;

                return Settings.ValidatorSettings.CasetteCapacity > 0 ? Settings.ValidatorSettings.CasetteCapacity : 1000;
            }
        }

        protected IDBKioskData KioskData => kioskData ?? (kioskData = DependencyManager.Resolve<IDBKioskData>());

        protected IUIManager UIManager => uiManager ?? (uiManager = DependencyManager.Resolve<IUIManager>());

        public int? UnsuccessfulTries { get; set; }

        public IDBBillsManager BillsManager => billsManager ?? (billsManager = DependencyManager.Resolve<IDBBillsManager>());

        /// <summary>
        /// Кассета купюроприемника была извлечена
        /// </summary>
        public bool IsCassettedRemoved
        {
            get { return _isCassetteRemoved; }
            set
            {
                _isCassetteRemoved = value;
                OnPropertyChanged(nameof(IsCassettedRemoved));
            }
        }

        private bool InMarkingNoteInPayoutProcess
        {
            // True while either the note-stored handle or the payout-marking handle is unsignaled.
            get { return !_waitNoteStoredEvent.WaitOne(0) || !_markingNoteInPayout.WaitOne(0); }
        }

        public WaitHandle BillStackingHandle => billStackingAllowEvent;

        /// <summary>
        /// An unsignaled stacking handle means a bill is being stacked; the same reading applies to
        /// the completion handle below.
        /// </summary>
        public bool IsBillStackingInProgress => !billStackingAllowEvent.WaitOne(0);

        public bool InCompleteReceiveEvent => !_completeReceiveEvent.WaitOne(0);

        public void TryInstallNewCassette()
        {
            var cassetteId = PaymentContextManager.LastOpenCassetteId;
            // A cassette record is opened only when none is open (id 0) and the terminal id is
            // known. The cassette-full flag is then cleared.
            if (cassetteId == 0 && TerminalId > 0)
            {
                cassetteId = PaymentContextManager.OpenCassette(CasetteCapacity, TerminalId);
                Logger.InfoFormat("Новая кассета #{0} установлена", cassetteId);
                SetErrorType(PR_ERROR_TYPE.BillAcceptorCassetteFull, false, true);
            }
        }

        /// <summary>
        /// Начало инициализации валидатора
        /// </summary>
        private void OnValidatorInitializing(object sender, EventArgs e)
        {
            Logger.Info("Инициализация устройства");
            // Cassette bookkeeping needs a terminal id and is skipped without one.
            if (TerminalId > 0)
            {
                var cassetteId = PaymentContextManager.LastOpenCassetteId;
                if (cassetteId == 0)
                {
                    cassetteId = PaymentContextManager.OpenCassette(CasetteCapacity, TerminalId);
                    // IsNewCassette is set here only when a fresh cassette record had to be
                    // opened.
                    IsNewCassette = true;
                    Logger.InfoFormat("Новая кассета #{0} установлена", cassetteId);
                }
                else if (IsCassettedRemoved)
                {
                    Logger.InfoFormat("Предыдущая кассета #{0} установлена", cassetteId);
                }
                // After an initialization, the removed flag is cleared so the next initialization
                // does not report the cassette again.
                if (IsCassettedRemoved)
                {
                    Logger.Info("Стекер купюроприймача не знятий!");
                    IsCassettedRemoved = false;
                }
            }
            if (Validator.CurrentState == ValidatorState.Failure)
            {
                Logger.Info("Аппаратный сбой устройства");
                // A device already in Failure is handled as a failure event with code 0. Otherwise
                // the bill acceptor device error is cleared.
                ValidatorOnFailure(null, new FailureEventArgs(0));
            }
            else
            {
                SetErrorType(PR_DEVICE_ERROR_TYPE.BillAcceptor, false);
                var bnfState = Validator.BNFState;
                string state = null;
                // The BNF state is attached to the event only when it is not None, in the form
                // "BNF_State=<state>;".
                if (bnfState != ValidatorBNFState.None)
                    state = string.Format("BNF_State={0};", bnfState);

                EventManager.AddToEventLog(EventSource.BillAcceptor, EventCode.BillAcceptorInitialized, state);
            }

            Logger.Info("Инициализация устройства окончена");
            // Receiving is re-enabled after initialization only when the module is Ready and the
            // current pay method is cash.
            if (_state == PrState.Ready &&
                ClientServiceContext.PayMethodType == PaymentMethodTypes.Cash.GetId())
            {
                EnableReceive();
            }
        }

        /// <summary>
        /// Обработчик события прихода валидатора в режим ожидания
        /// </summary>
        private void OnValidatorIdle(object sender, EventArgs e)
        {
            // When stacking is not in progress, idle work runs immediately on this thread.
            // Otherwise a background thread waits for stacking up to
            // _billStackingAllowEventTimeout and then runs the work on the UI thread anyway, only
            // logging on timeout.
            if (billStackingAllowEvent.WaitOne(0))
            {
                OnValidatorIdleInternal();
            }
            else
            {
                Run.OnBackgroundThread(() =>
                {
                    if (!billStackingAllowEvent.WaitOne(_billStackingAllowEventTimeout))
                    {
                        Logger.Error("Потік вкладання купюри зайнятий...");
                    }
                    Run.OnUiThread(null, () => OnValidatorIdleInternal());
                });
            }
            

            // This check does not wait for the idle work above. While payment completion is
            // running, the validator is disabled so it stops taking notes.
            if (_completeReceiveEvent.WaitOne(0))
            {
                return;
            }

            Logger.Warn(
                "Модуль в процесі закриття платежів, приймання банкнот не дозволено. Валідатор буде переведено в Disabled.");
            try
            {
                Validator.Disable();
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
            }
        }

        private void OnValidatorIdleInternal()
        {
            // On a payout validator, an idle pass is skipped while another one is running. The
            // handle stays reset during the pass and is set again in finally.
            if (Validator.IsPayout && !_onValidatorIdleEvent.WaitOne(0))
                return;

            _onValidatorIdleEvent.Reset();

            try
            {
                // Only when no marking is pending, a background thread waits on both handles, each
                // bounded by its timeout, and then signals _inStackingProcess.
                if (!InMarkingNoteInPayoutProcess)
                {
                    Run.OnBackgroundThread(() =>
                    {
                        _waitNoteStoredEvent.WaitOne(WaitNoteStoredTimeout);
                        _markingNoteInPayout.WaitOne(_markingNoteInPayoutTimeout);
                        _inStackingProcess.Set();
                    });
                }

                Logger.Info("Режим ожидания");
                TryInstallNewCassette();
                // Payment-allowed handling runs before the cassette-full flag is cleared and
                // before the general idle handler.
                if (IsPaymentAllowed)
                    OnPaymentAllowed();
                UnsetCassettFull();

                OnValidatorIdle();
            }
            finally
            {
                _onValidatorIdleEvent.Set();
            }
        }


        private void UnsetCassettFull()
        {
            // Both the bill acceptor device error and the cassette-full flag are cleared, and only
            // when the cassette-full bit is currently set.
            if ((_errorType & PR_ERROR_TYPE.BillAcceptorCassetteFull) == PR_ERROR_TYPE.BillAcceptorCassetteFull)
            {
                SetErrorType(PR_DEVICE_ERROR_TYPE.BillAcceptor, false);
                SetErrorType(PR_ERROR_TYPE.BillAcceptorCassetteFull, false, true);
            }
        }

        /// <summary>
        /// Обработчик события приёма купюры на проверку
        /// </summary>
        private void OnValidatorAcceptingBill(object sender, EventArgs e)
        {
            Logger.Info("Купюра принята и проверяется");
            OnValidatorBusy();
        }

        /// <summary>
        /// Обработчик события вставленной карты в ридер
        /// </summary>
        private void OnCardInserted(object sender, CommandResult<CardData> e)
        {
            Logger.Info("Карта #" + e.Value.Number + " вставлена");
            OnCardInserted(e);
            // When no service has been chosen yet (ServiceId 0), the service bound to the
            // "CardReader" identity is loaded.
            if (CurrentItem.ServiceId == 0)
                ClientServiceContext.LoadServiceByIdentity("CardReader");
        }

        private void OnCardRemoved(object sender, EventArgs e)
        {
            Logger.Info("Карту забрали");
            OnCardRemoved();
        }
        #endregion
    }
}
