    /*
     * Handles Next on the cash-out card number page. The typed number must first pass a format
     * check and then the supported-card check; a failure shows an error message or the
     * card-not-supported popup and stops there. For bank transfers, the remaining step is stored
     * as the PageNextAction global and the payment method page is loaded instead; for other
     * methods it runs at once. That step, after any phone entry, sends a non-cash validation with
     * summed amounts and the service properties, then runs the start-page Next command for the
     * current payment method on the UI thread.
     */
    namespace Dispatcher.Xaml.Cashout.GeneralPages.ViewModels
    {
        using System;
        using System.Linq;
        using System.Windows.Input;
    
        using Controls;
        using Controls.Commands;

        using global::Utilities;
        using global::Utilities.ExtensionHelpers;

        using Dispatcher.Xaml.CreditCard;
        using global::PaymentModules;
        using Context;
        using MessageBoxes;
        using Helpers;
        using NCP.ViewModels;
        using Garvifen.BusinessObjects.NonCashPayments;
        using Garvifen.BusinessObjects.Payments;


        public class CardNumberEnterViewModel : CardNumberEnterVM
        {
            private ICommand _nextCommand;

            public CardNumberEnterViewModel()
            {
                _nextCommand = new RelayCommand(ExecuteNext, CanExecuteNext);
            }

            /// <summary>
            /// Replaces the base command with this class's own execute and can-execute pair.
            /// </summary>
            public override ICommand NextCommand => _nextCommand;

            private void ExecuteNext(object o)
            {
                // The format check comes first, so a malformed number gets message 2410 rather
                // than the not-supported popup.
                var isOwnOk = AccountsValidator.CheckCardNumber(Text);
            
                if (!isOwnOk)
                {
                    UIDispatcher.ShowInfoMessageBox(
                        2410,
                        iconType: IconType.Error,
                        isAbortBtn: true);
                    return;
                }

                var isOk = ValidateCardNumber(this.Text);

                if (!isOk)
                {
                    UIDispatcher.ShowMessageBox(new CreditСardNotSupportedPopup(Text, ClearCardData));
                    return;
                }

                bool isBankTransfer = PaymentMethod.BankTransfer.IsEqual(PageVM.ClientServiceContext.PayMethod);

                if (isBankTransfer)
                {
                    // The step is not run here; it is stored under PageNextAction, and the payment
                    // method page is loaded in its place.
                    PageVM.ClientServiceManager.GlobalVariables.SetValue("PageNextAction", (Action)ExecuteNextInternal);
                    PageVM.ClientServiceContext.LoadChoosePaymentMethodPage(true, false);
                    return;
                }

                ExecuteNextInternal();
            }

            private void ExecuteNextInternal()
            {
                // While a validation is already running, this call only logs a warning, so a
                // second tap cannot start another.
                if (NcpBase.InValidationProcess)
                {
                    PageVM.Logger.Warn("Валідація вже запущена.");
                    return;
                }

                // The request is built inside the callback, so it uses values as they stand after
                // any phone entry.
                UIDispatcher.CheckIfNeedEnterPhoneNumber(
                    () =>
                        {
                            var extPayId = ClientService.GetPayId();
                            // PayAmount sums every client service's entered money, counting null
                            // as 0, and CommAmount sums their commissions. Example: entries of 100
                            // and null with commissions of 2 and 0 give 100 and 2.
                            var args = new InValidateNcpArgs
                                           {
                                               PayAmount = PageVM.ClientServiceManager.ClientServices.Sum(
                                                   x => x.UserMoneyInput ?? 0),
                                               CommAmount = PageVM.ClientServiceManager.ClientServices.Sum(
                                                   x => x.CommissionByPaySum),
                                               PayMethodId = PageVM.ClientServiceContext.PayMethod,
                                               ServiceId = ClientService.ServiceId,
                                               PayId = extPayId,
                                               Props =
                                                   ClientService.Properties.ToDictionary(
                                                       pair => pair.Key,
                                                       pair => pair.Value)
                                           };

                            // If the current item lacks either a kiosk lock id or a payout id, its
                            // pay, lock and payout ids are all set to the new pay id; otherwise
                            // its existing ids are kept.
                            if (ModuleContext.ClientServiceManager.CurrentItem.KioskLockId == 0 || ModuleContext.ClientServiceManager.CurrentItem.PayoutId == 0)
                            {
                                ModuleContext.ClientServiceManager.CurrentItem.PayId = ModuleContext.ClientServiceManager.CurrentItem.KioskLockId = ModuleContext.ClientServiceManager.CurrentItem.PayoutId = extPayId;
                            }

                            // The payout id sent is the item's pay id, which may be an existing
                            // one rather than extPayId.
                            args.PayoutId = ModuleContext.ClientServiceManager.CurrentItem.PayId;

                            NcpBase.ValidateNcp(
                                args,
                                () =>
                                    {
                                        PageVM.Variables["NeedSetLastCommandsOnPreviousPage"] = true.ToString();
                                        Run.OnUiThread(
                                            null,
                                            () =>
                                                {
                                                    // Built without arguments, so its action follows the
                                                    // current payment method, with no next action and no
                                                    // can-execute check.
                                                    var nextCommand =
                                                        Dispatcher.Xaml.Cashout.Commands.CashoutNextCommads.CreateStartPageNextCommand();

                                                    nextCommand.Execute(this);
                                                });
                                    },
                                false);
                        });
            }
        }
    }
