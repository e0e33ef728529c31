/*
 * Drives a cash-acceptance payment page. On load it subscribes to payment-receiver, cash-validator
 * and dialog-window events, forces the cash pay method, and then either resumes a paused payment
 * or starts a new receive. On unload it removes those subscriptions, cancels the shared token,
 * closes receiving unless the payment is paused, and resets the finalizer. Receiver events are
 * mostly marshalled to the UI thread and forwarded to empty virtual hooks that derived pages
 * override to update their buttons. A pay click checks that the current item is paid, guards
 * against repeats, shows the validation window and completes receiving on a background thread.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Dispatcher.Context;
using Dispatcher.Helpers;
using Dispatcher.MessageBoxes;
using Dispatcher.Validation;
using Dispatcher.Xaml.Verification;
using Dispatcher.Xaml.Verification.Popup;
using Interfaces;
using Interfaces.Device.Dispenser;
using Interfaces.CashValidator;
using Interfaces.CashValidator.Events;
using Interfaces.CashValidator.Enums;
using Interfaces.ClientService;
using Interfaces.PaymentReceiver;
using Interfaces.PaymentReceiver.Event;
using log4net;
using Garvifen.BusinessObjects.Ad;
using Garvifen.BusinessObjects.Client;
using Garvifen.BusinessObjects.PR;
using Garvifen.BusinessObjects.Payments;
using Utilities;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Controls
{
    /// <summary>
    /// Base page for cash acceptance; it keeps the event wiring and receive flow, while derived
    /// pages fill in the empty virtual hooks.
    /// </summary>
    public class MoneyReceivePage : PaymentPage, IMoneyReceivePage
    {
        /// <summary>
        /// Cleared on load when any client service carries the block_back_button_on_pay variable;
        /// volatile so that reads on other threads see the latest write.
        /// </summary>
        protected volatile bool EnabledBackButton = true;

        /// <summary>
        /// Static, so every instance of the page shares one source; CreateToken creates it,
        /// OnPageUnloaded cancels it and BeginReceive disposes of it once cancelled.
        /// </summary>
        private static CancellationTokenSource _tokenSource;
        private static CancellationToken _token;

        /// <summary>
        /// Reads and writes straight through to ModuleContext.PaymentsReceiver with no null check;
        /// while true, BeginReceive and ContinueReceive return at once and OnPageLoaded keeps the
        /// current dialog and skips the ad.
        /// </summary>
        protected bool InWaitClosePayments
        {
            get => ModuleContext.PaymentsReceiver.InWaitClosePayments;
            set => ModuleContext.PaymentsReceiver.InWaitClosePayments = value;
        }

        /// <summary>
        /// Called through Run.OnUiThread when the receiver allows payment, and directly from
        /// PayClickInternal before the validation window opens.
        /// </summary>
        protected virtual void OnPaymentAllowed()
        {
        }

        /// <summary>
        /// Gets false once cash is in or the validator is busy, and true only when the validator is
        /// idle, no bill is stacking and paid cash is zero.
        /// </summary>
        protected virtual void UpdateButtonsState(bool value)
        {
        }

        /// <summary>
        /// Reached only when the dispenser needs no release or its release succeeded.
        /// </summary>
        protected virtual void OnPaymentOkClosed()
        {
        }

        protected virtual void PaymentProhibited()
        {
        }

        /// <summary>
        /// Called after a bill is accepted and again each time the validator goes idle.
        /// </summary>
        protected virtual void UpdateButtonsAfterStackingABill()
        {
        }

        /// <summary>
        /// Closing a dialog of one of these exact runtime types resumes a paused payment;
        /// subclasses of these types do not match.
        /// </summary>
        private readonly Type[] OnNeedContinuePaymentPopups = new Type[]
        {
            typeof(ChooseMethod),
            typeof(MessageBoxText),
            typeof(ValidationFailedBox),
            typeof(SelectDiiaSharingDocumentTypePopup),
            typeof(DiiaQr),
            typeof(DiiaQrTwoStep),
            typeof(DiiaQrSign)
        };

        /// <summary>
        /// Null while the receiver is not ready, in which case the null-conditional check in
        /// InstancePaymentOkClosed skips the dispenser entirely.
        /// </summary>
        private IDispenserManager Dispenser => ModuleContext.PaymentsReceiver?.Dispenser;

        #region override page methods

        protected override void OnPageLoaded()
        {
            try
            {
                base.OnPageLoaded();
                // Clears the NCP context before the receive starts, so none of it carries into
                // this payment.
                ClientServiceContext.ClearNcpContext();

                EnabledBackButton = !ClientServiceManager.ClientServices.Any(x => x.Variables.HasVariable("block_back_button_on_pay"));

                var payService = ModuleContext.PaymentsReceiver;
                if (payService != null)
                {
                    payService.ValidatorIdle += InstanceValidatorIdle;
                    payService.ValidatorBusy += InstanceValidatorBusy;
                    payService.PaymentAllowed += InstancePaymentAllowed;
                    payService.PaymentProhibited += InstancePaymentProhibited;
                    payService.PaymentOkClosed += InstancePaymentOkClosed;
                    payService.PaymentCancelClosed += InstancePaymentCancelClosed;
                    payService.BillIncorrect += PaymentsReceiverBillIncorrect;
                    payService.BillAccepted += InstanceBillAccepted;
                    payService.CardRemoved += OnCardRemoved;
                    // Added only when the receiver exists, while OnPageUnloaded removes it in
                    // every case.
                    UIDispatcher.DialogWindowClosed += OnDialogWindowClosed;
                }
                else
                {
                    Logger.Warn("Модуль PaymentsReceiver не готов");
                }

                var validator = ModuleContext.CashValidator;
                if (validator != null)
                {
                    validator.CassetteRemoved += OnValidatorCassetteRemoved;
                    validator.BillStacked += ValidatorOnBillStacked;
                }
                else
                {
                    Logger.Fatal("Критическая ошибка купюроприемника");
                }

                // With no context, the event subscriptions stay active but no receive is started.
                if (ClientServiceContext is null)
                    return;

                // Zero is treated as unset; any other method whose type is not cash is also
                // replaced with cash.
                if (ClientServiceContext.PayMethod == 0 ||
                    ClientServiceContext.PayMethod.PayMethodType() != Garvifen.BusinessObjects.Payments.PaymentMethodTypes.Cash.GetId())
                {
                    ClientServiceContext.PayMethod = PaymentMethod.Cash.GetId();
                }

                // If any service already holds cash, for example 50, the back keys are disabled so
                // the user cannot leave with money inserted.
                if (ClientServiceManager.ClientServices.Any(cs => cs.TotalCashSum > decimal.Zero))
                {
                    SetBackKeysState(false);
                }

                // A paused payment is resumed instead of restarted, so money already taken stays
                // in the same payment.
                if (ClientServiceContext.IsPaymentPaused)
                {
                    ClientServiceContext.ContinuePayment();
                    ContinueReceive();
                }
                else
                {
                    BeginReceive();
                }

                if (!InWaitClosePayments)
                {
                    UIDispatcher.CloseDialogWindow();
                    UIDispatcher.ShowAdvertisementPopup(AdPlace.Cash, 5);
                }
            }
            catch (Exception e)
            {
                // Any exception is logged, and the page stays loaded with whatever subscriptions
                // were made before the failure.
                Logger.Error(e.Message, e);
            }
        }

        protected override void OnPageUnloaded()
        {
            // Cancels the token that BeginReceive passed to the receiver, if a source was created.
            _tokenSource?.Cancel();
            base.OnPageUnloaded();
            var payService = ModuleContext.PaymentsReceiver;

            if (payService != null)
            {
                payService.ValidatorIdle -= InstanceValidatorIdle;
                payService.ValidatorBusy -= InstanceValidatorBusy;
                payService.PaymentAllowed -= InstancePaymentAllowed;
                payService.PaymentProhibited -= InstancePaymentProhibited;
                payService.PaymentOkClosed -= InstancePaymentOkClosed;
                payService.PaymentCancelClosed -= InstancePaymentCancelClosed;
                payService.BillIncorrect -= PaymentsReceiverBillIncorrect;
                payService.BillAccepted -= InstanceBillAccepted;
                payService.CardRemoved -= OnCardRemoved;
            }
            else
            {
                Logger.Warn("Модуль PaymentsReceiver не готов");
            }

            UIDispatcher.DialogWindowClosed -= OnDialogWindowClosed;
            var validator = ModuleContext.CashValidator;

            if (validator != null)
            {
                validator.CassetteRemoved -= OnValidatorCassetteRemoved;
                validator.BillStacked -= ValidatorOnBillStacked;
            }
            else
            {
                Logger.Fatal("Критическая ошибка купюроприемника");
            }


            // A paused payment is left open so that a later load can resume it through
            // ContinuePayment.
            if (ClientServiceContext != null && !ClientServiceContext.IsPaymentPaused)
            {
                CompleteReceive(false);
            }

            PaymentFinalizer.ResetState();
        }

        #endregion

        #region  events

        private void OnValidatorCassetteRemoved(object sender, EventArgs e)
        {
            Run.OnBackgroundThread(() =>
            {
                Logger.Warn("Кассета снята!");
                // Blocks this background thread until the stacking handle is signalled, so a bill
                // being stacked finishes before the page switches to UIStart.
                ModuleContext.PaymentsReceiver.BillStackingHandle.WaitOne();

                UIDispatcher.LoadPage("UIStart");
            });
        }

        private void ValidatorOnBillStacked(object sender, BillStackedEventArgs billStackedEventArgs)
        {
            UIDispatcher.MainWindow.HideDialogMessage();
        }

        private void PaymentsReceiverBillIncorrect(object sender, NominalEventArgs args)
        {
            try
            {
                // Translation 1804 is used as a format string, with the rejected nominal as its
                // argument.
                UIDispatcher.ShowTextMessageBox(string.Format(LanguageContext.Translate(1804), args.Nominal));
            }
            catch (Exception e)
            {
                Logger.Error(e.Message, e);
            }
        }

        private void InstanceBillAccepted(object sender, PaymentEventArgs e)
        {
            Run.OnUiThread(this, () =>
            {
                // An accepted bill locks the back keys and restarts the page timer.
                SetBackKeysState(false);
                UpdateButtonsAfterStackingABill();
                UIDispatcher.StartTimer();
            });
        }

        private void OnCardRemoved(object sender, EventArgs e)
        {
            // With nothing paid there is nothing to close, so the user simply returns to the
            // default page.
            if (ClientServiceManager.PaidCash == decimal.Zero)
            {
                // коли платіж не почався, викидуємо на головну
                UIDispatcher.LoadDefaultPage();
                return;
            }

            Logger.Info("Card removed, закриття платежів...");
            CompleteReceive(false);
        }

        private void OnDialogWindowClosed(object sender, EventArgs e)
        {
            // Needs a non-null sender; all three conditions must hold before the payment is
            // resumed.
            var senderType = sender.GetType();
            if (OnNeedContinuePaymentPopups.Any(x => x == senderType)
                && ModuleContext.PaymentsReceiver.State == PrState.Receiving
                && ClientServiceContext.IsPaymentPaused)
            {
                ClientServiceContext.ContinuePayment();
                ContinueReceive();
            }
        }

        #endregion

        #region iPaymentsReceiver events

        private void InstancePaymentOkClosed(object sender, EventArgs e)
        {
            Run.OnUiThread(this, () =>
            {
                // Marked before the dispenser check, so the finalizer sees the validator as closed
                // even when the release fails.
                PaymentFinalizer.ValidatorClosed = true;

                // если диспенсер требует выдачи товара выдаем.
                if (Dispenser?.ReleaseRequired ?? false)
                {
                    // если диспенсер отменяет выдачу - закрываем платеж с ошибкой
                    if (!Dispenser.Release())
                    {
                        Logger.Debug($"Товар не выдан");
                        // On a failed release the current item gets this status code and
                        // description, and OnPaymentOkClosed is not called.
                        ClientServiceManager.CurrentItem.StatusCodeId = 16;
                        ClientServiceManager.CurrentItem.PayDesc =
                            "Платеж закрыт с ошибкой, так как не удалось выдать товар из диспенсера";
                        return;
                    }

                    Logger.Debug($"Товар выдан");
                }

                OnPaymentOkClosed();
            });
        }

        private void InstancePaymentCancelClosed(object sender, EventArgs e)
        {
            Run.OnUiThread(this, () =>
            {
                PaymentFinalizer.ValidatorClosed = true;

                // A timed-out session goes to the default page rather than back to the previous
                // payment page.
                if (TimerTimedOut)
                {
                    UIDispatcher.LoadDefaultPage();
                    return;
                }

                UIDispatcher.ReturnFromPaymentPage();
            });
        }

        private void InstancePaymentAllowed(object sender, EventArgs e)
        {
            // The flag makes the forced close run once even if the receiver raises PaymentAllowed
            // several times; this call runs on the event's own thread, and OnPaymentAllowed is
            // still queued afterwards.
            if (!ForceCompleteReceiveStarted && ClientServiceManager.ContainsChewedService)
            {
                ForceCompleteReceiveStarted = true;
                Logger.Warn($"Закриваємо платежі через те, що в списку сервісів міститься сервіс зажовки.");
                CompleteReceiveAndLoadFinalPage(true);
            }

            Run.OnUiThread(this, OnPaymentAllowed);
        }

        private void InstancePaymentProhibited(object sender, EventArgs e)
        {
            Run.OnUiThread(this, PaymentProhibited);
        }

        /// <summary>
        /// Marshals to the UI thread; callers that are already on it queue a nested call.
        /// </summary>
        private void SetBackKeysState(bool value)
        {
            Run.OnUiThread(this, () => { UpdateButtonsState(value); });
        }

        private void InstanceValidatorBusy(object sender, EventArgs e)
        {
            Run.OnUiThread(this, () =>
            {
                SetBackKeysState(false);
                UIDispatcher.StartTimer();
                UIDispatcher.CloseDialogWindow();
            });
        }

        protected static bool InBillAcceptance =>
            ModuleContext.PaymentsReceiver?.Validator.CurrentState == ValidatorState.Escrow;

        private void InstanceValidatorIdle(object sender, EventArgs e)
        {
            Run.OnUiThread(this, () =>
            {
                var paymentsReceiver = ModuleContext.PaymentsReceiver;

                // The back keys are re-enabled only if nothing has been paid; after a 20 bill,
                // PaidCash is 20 and they stay locked.
                if (paymentsReceiver != null && !paymentsReceiver.IsBillStackingInProgress &&
                    ClientServiceManager.PaidCash == decimal.Zero)
                {
                    SetBackKeysState(true);
                }

                UpdateButtonsAfterStackingABill();
                UIDispatcher.StartTimer();
            });
        }

        private void BeginReceive()
        {
            if (InWaitClosePayments)
                return;

            Run.OnBackgroundThread(() =>
            {
                try
                {
                    // With more than five services, for example six, the validation window is
                    // shown and a fresh cancellable token is created; otherwise a cancelled source
                    // is dropped and the default token is used.
                    if (ModuleContext.ClientServiceManager.ClientServices.Count > 5)
                    {
                        if (!UIDispatcher.PopupContentIsValidationScreen)
                            UIDispatcher.ShowValidationWindow();

                        CreateToken();
                    }
                    else if (_tokenSource?.IsCancellationRequested ?? false)
                    {
                        _tokenSource?.Dispose();
                        _tokenSource = default;
                        _token = default;
                    }

                    // With five or fewer services and a live source, the token created earlier is
                    // reused.
                    ModuleContext.PaymentsReceiver?.BeginReceive(_token);
                }
                catch (Exception e)
                {
                    Logger.Error(e.Message, e);
                }

                // can be finished before show Validation Screen
                // hide it if not
                if (ModuleContext.ClientServiceManager.ClientServices.Count > 5 &&
                    !(UIDispatcher.PopupContent is AdvertisementPopup))
                {
                    // Runs after the receiver's BeginReceive returns; it waits on the service
                    // manager before it closes the dialog.
                    ModuleContext.ClientServiceManager.WaitValidationAd();
                    UIDispatcher.CloseDialogWindow();
                }
            });
        }

        private static void CreateToken()
        {
            // A source that is still live is cancelled before being replaced, so earlier holders
            // of its token see cancellation.
            if (_tokenSource?.IsCancellationRequested == false)
            {
                _tokenSource?.Cancel();
            }

            _tokenSource = new CancellationTokenSource();
            _token = _tokenSource.Token;
        }

        private void ContinueReceive()
        {
            if (InWaitClosePayments)
                return;

            // Highest thread priority, and exceptions are only logged, so a failed resume leaves
            // the page as it was.
            Run.OnBackgroundThread(() =>
                    {
                        try
                        {
                            ModuleContext.PaymentsReceiver?.ContinueReceive();
                        }
                        catch (Exception e)
                        {
                            Logger.Error(e.Message, e);
                        }
                    }
                , priority: ThreadPriority.Highest);
        }

        #endregion

        #region handlers

        public void PayClick(object sender, RoutedEventArgs e)
        {
            // An unpaid item shows a message box whose OK returns through DialogOK to
            // PayClickInternal, which skips this check.
            if (!ClientServiceManager.CurrentItem.IsPaid)
            {
                UIDispatcher.ShowMessageBox(new MessageBoxAmountWasNotPaidInFull());
                return;
            }

            PayClickInternal();
        }

        protected void PayClickInternal()
        {
            // IsPayClicked makes completion one-shot: further clicks are ignored once a pay click
            // has started it.
            if (IsPayClicked)
            {
                return;
            }

            IsPayClicked = true;

            OnPaymentAllowed();
            // The validation window is shown on the UI thread before the background completion
            // starts.
            UIDispatcher.ShowValidationWindow();
            DoPayActions();
        }


        private void DoPayActions()
        {
            Run.OnBackgroundThread(() =>
                    {
                        Logger.Info("Pay click...");
                        // Passes false, unlike the forced close in InstancePaymentAllowed, which
                        // passes true.
                        CompleteReceiveAndLoadFinalPage(false);
                    }
                , priority: ThreadPriority.Highest);
        }

        protected override void DialogOK(object sender)
        {
            // Only OK from the not-paid-in-full box is handled; it confirms paying the partial
            // amount, and OK from any other dialog is just logged.
            if (sender is MessageBoxAmountWasNotPaidInFull)
            {
                PayClickInternal();
                return;
            }

            Logger.DebugFormat("Не назначенное событие OK от {0}", sender);
        }

        #endregion
    }
}
