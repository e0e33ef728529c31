    /*
     * Builds the Next command for a cash-out start page and picks its action by payment method:
     * the payMethodId passed in, or else the context's current method. For the MonoQR keypad
     * method it opens the cash-out amount page; once an amount is entered, it confirms the
     * non-cash payment on a background thread and then loads the MonoQR cash-out page. Any other
     * method starts requisite validation and then calls the optional next action. The
     * canExecuteNext predicate is passed to the command unchanged.
     */
    namespace Dispatcher.Xaml.Cashout.Commands
    {
        using System;
        using System.Threading;
        using System.Windows.Input;

        using global::Utilities;

        using Garvifen.BusinessObjects.NonCashPayments;
        using Garvifen.BusinessObjects.Payments;

        using Dispatcher.Context;
        using Dispatcher.Controls.Commands;
        using Dispatcher.Xaml.NCP.ViewModels;
        using Dispatcher.Helpers;

        public static class CashoutNextCommads
        {
            public static ICommand CreateStartPageNextCommand(int? payMethodId = null, Action<object> next = null, Predicate<object> canExecuteNext = null)
            {
                ICommand nextCommand = null;
                // The method is read when the command is built, not when it runs, so a later
                // change of method does not affect a command already created.
                switch (payMethodId ?? ModuleContext.ClientServiceContext.PayMethod)
                {
                    case (int)PaymentMethod.MonoqrKeypad:
                        nextCommand =  new RelayCommand(
                            context =>
                                {
                                    MonoQRCashoutNextCommad.ExecuteNext(context, next);
                                },
                            canExecuteNext);
                        break;

                    default:
                        nextCommand =  new RelayCommand(
                            context =>
                                {
                                    DefaultNextCommand.ExecuteNext(context, next);
                                },
                            canExecuteNext);
                        break;
                }

                return nextCommand;
            }
        }

        internal static class DefaultNextCommand
        {
            public static void ExecuteNext(object context, Action<object> next = null)
            {
                // next runs right after BeginValidate returns; with a null next, only validation
                // is started.
                ModuleContext.RequisitesValidator.BeginValidate(null);
                if (next != null)
                {
                    next(context);
                }
            }
        }

        internal class MonoQRCashoutNextCommad : NcpBase
        {
            public static void ExecuteNext(object context, Action<object> next = null)
            {
                UIDispatcher.LoadEnterCashOutAmountPage(
                    (c) =>
                        {
                            void act()
                            {
                                // Runs on a background thread so the amount page is not held up
                                // while the confirmation request is made.
                                InConfirmNcpArgs inConfirmNcpArgs = CreateInConfirmNcpArgs();
                                ConfirmNcp(inConfirmNcpArgs, () =>
                                    {
                                        // Runs as ConfirmNcp's completion callback, waiting on the
                                        // validation ad before the MonoQR page loads.
                                        ModuleContext.ClientServiceManager.WaitValidationAd();
                                        UIDispatcher.LoadPage("Cashout/MonoQrCashout/MonoQrCashoutPage");
                                    });
                            }
                            Run.OnBackgroundThread(act, 2, ThreadPriority.Normal);
                        });
            }
        }
    }
