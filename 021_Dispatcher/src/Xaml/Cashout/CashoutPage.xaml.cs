/*
 * Runs a cash payout page. On load it may show the bank commission, then subscribes to the payment
 * receiver's payout events. It records the payment sums and asks the receiver to pay out the
 * user's entered amount. Dispensing and held-note events call StartTimer, and a completed dispense
 * shows the validation window and then the final page. The timeout closes the payout and leaves
 * the page. Receiver error events and state errors go through one guarded handler, so only the
 * first one shows a message; all handlers are removed on unload.
 */
using System.Windows;
using Garvifen.BusinessObjects;
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Controls.Base;
using Dispatcher.Helpers;
using Interfaces.PaymentReceiver.Event;
using Utilities;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Xaml.Cashout
{
    /// <summary>
    ///     Cashout
    /// </summary>
    public partial class CashoutPage
    {
        /// <summary>
        /// Static, so every instance of the page shares it; it only makes the check-and-set of
        /// _proceedError atomic.
        /// </summary>
        private static readonly object _operationLock = new object();

        private decimal? _bankCommission;
        /// <summary>
        /// Set by the first error report and never cleared in this instance, so later error reports
        /// on the same page return at once; volatile because receiver events may set it from
        /// another thread.
        /// </summary>
        private volatile bool _proceedError;


        public CashoutPage()
        {
            InitializeComponent();
        }

        /// <summary>
        ///     Комиссия банка (отображается при выдаче)
        /// </summary>
        public decimal? BankCommission
        {
            get => _bankCommission;
            set
            {
                _bankCommission = value;
                NotifyPropertyChanged(nameof(BankCommission));
            }
        }

        protected override void OnPageLoaded()
        {
            // The commission is loaded only when the variable equals 2; a missing variable counts
            // as 0 and BankCommission stays null.
            if (Variables["show_bank_commission_on_payout"].GetObjValueOrDefault(0) == 2)
            {
                BankCommission = ClientService["commission"].ToNullabeDecimal();
            }

            var receiver = ModuleContext.PaymentsReceiver;
            if (receiver != null)
            {
                // Handlers are attached before the payout starts so that events raised during
                // dispensing reach this page; OnPageUnloaded detaches them.
                receiver.NoteHeldInBezel += NoteHeldInBezel;
                receiver.BillDispensed += BillDispensed;
                receiver.BillDispensing += BillDispensing;
                receiver.ErrorDuringPayout += ErrorDuringPayout;
            }
            else
            {
                Logger.Warn("Модуль PaymentsReceiver не готов");
                return;
            }

            // Returning here leaves the handlers attached but starts neither the payment nor the
            // payout.
            if (!receiver.Validator.IsPayout)
            {
                Logger.Warn("Купюроприймач не підтримує видачу готівки!");
                return;
            }

            // The payment sums are set and PayClientServices is called before any cash is
            // requested.
            OpenPayment();
            if (ClientService.UserMoneyInput != null)
            {
                Logger.Info("Розпочинаємо видачу готівки!");
                // The amount is cast to int, so a fractional part is dropped: 150.75 becomes a
                // payout of 150.
                receiver.PayoutAmount((int)ClientService.UserMoneyInput.GetValueOrDefault(), isTestPayout: false);
            }
        }

        protected override void OnPageUnloaded()
        {
            base.OnPageUnloaded();
            var receiver = ModuleContext.PaymentsReceiver;
            if (receiver != null)
            {
                receiver.NoteHeldInBezel -= NoteHeldInBezel;
                receiver.BillDispensed -= BillDispensed;
                receiver.BillDispensing -= BillDispensing;
                receiver.ErrorDuringPayout -= ErrorDuringPayout;
            }
            else
            {
                Logger.Warn("Модуль PaymentsReceiver не готов");
            }
        }

        public override void TimerTimeout()
        {
            Logger.Info("Закриття видачі по таймауту...");
            // The receiver is closed only if it exists, but the final page loads in either case.
            ModuleContext.PaymentsReceiver?.ClosePayout();
            UIDispatcher.LoadFinalPage(ClientServiceManager.ClientServices);
        }

        public override void PaymentsReceiverStateError()
        {
            // A receiver state error reuses the payout error path, reporting the amount already
            // dispensed as the sum, with a null sender.
            ErrorDuringPayout(null,
                new ErrorPayoutEventArgs(ClientService.DispensedAmount));
        }


        #region PaymentReceiver Events

        private void ErrorDuringPayout(object sender, ErrorPayoutEventArgs e)
        {
            // Without the lock, an error event and a state error arriving together could both pass
            // the check and show two message boxes.
            lock (_operationLock)
            {
                if (_proceedError) return;
                _proceedError = true;
            }
            // Logging and the message box run off the raising thread; the final page loads from
            // the message box callback, not directly.
            Utilities.Run.OnBackgroundThread(() =>
            {
                Logger.Info(
                    $@"Видача завершилася з помилкою. Видано {e.Sum} {e.ValidatorCurrency}.");

                UIDispatcher.ShowInfoMessageBox(
                    $"Сталася помилка під час видачі, видано {e.Sum} із {ClientService.UserMoneyInput}. Будь ласка, зверніться в службу підтримки.",
                    25, true, true, false, () => UIDispatcher.LoadFinalPage(ClientServiceManager.ClientServices));
            });
        }

        private void BillDispensing(object sender, PayoutAmountEventArgs e)
        {
            UIDispatcher.StartTimer();
        }

        private void BillDispensed(object sender, PayoutAmountEventArgs e)
        {
            Logger.Info("Видачу завершено");
            UIDispatcher.ShowValidationWindow();
            UIDispatcher.LoadFinalPage(ClientServiceManager.ClientServices);
        }

        private void NoteHeldInBezel(object sender, NominalEventArgs e)
        {
            UIDispatcher.StartTimer();
        }

        #endregion

        #region Payment Opening And Closing

        private void OpenPayment()
        {
            // A chained assignment, so the cash amount and the total cash sum both take the pay
            // sum with commission.
            ClientService.UserMoneyCash = ClientService.TotalCashSum = ClientService.PaySumWithCommission;
            ModuleContext.PaymentsReceiver.PayClientServices();
        }

        #endregion
    }
}
