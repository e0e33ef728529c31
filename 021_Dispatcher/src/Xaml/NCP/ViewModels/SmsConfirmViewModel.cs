/*
 * Confirms a non-cash payment with the SMS code the user typed. NextCommand shows the validation
 * window and passes the code to ConfirmNCP. ConfirmNCP builds the confirm arguments on a
 * background thread and passes a follow-up action to ConfirmNcp. The follow-up pays ordinary
 * services, then opens the final page. For a payout service it polls the NCP status instead and
 * moves to the cashout page or an info message.
 */
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Controls.Commands;
using Dispatcher.Helpers;
using Garvifen.BusinessObjects.NonCashPayments;

namespace Dispatcher.Xaml.NCP.ViewModels
{
    public class SmsConfirmViewModel : NcpBase
    {
        private string _smsCode;

        public SmsConfirmViewModel()
        {
            NextCommand = new RelayCommand(o =>
            {
                UIDispatcher.ShowValidationWindow();
                ConfirmNCP(SmsCode);
            });
        }

        /// <summary>
        /// Команда на подтверждение безналичной оплаты
        /// </summary>
        public RelayCommand NextCommand { get; }

        public string SmsCode
        {
            get => _smsCode;
            set
            {
                _smsCode = value;
                NotifyPropertyChanged(nameof(SmsCode));
            }
        }

        private void ConfirmNCP(string code)
        {
            Utilities.Run.OnBackgroundThread(() =>
            {
                // The arguments come from the base class; only the SMS code is added here.
                var args = CreateInConfirmNcpArgs();
                args.SmsCode = code;
                ConfirmNcp(args, () =>
                {
                    // For a non-payout service, each service's cash and total are set to its sum
                    // with commission before paying; a PaySumWithCommission of 105 makes both
                    // UserMoneyCash and TotalCashSum 105.
                    if (!ClientService.IsPayoutService)
                    {
                        foreach (var item in ClientServiceManager.ClientServices)
                        {
                            item.UserMoneyCash = item.TotalCashSum = item.PaySumWithCommission;
                        }
                        ModuleContext.PaymentsReceiver.PayClientServices();
                    }
                    ModuleContext.ClientServiceManager.WaitValidationAd();
                    // This branch reads the current item's flag, not the
                    // ClientService.IsPayoutService flag checked above.
                    if (ClientServiceManager.CurrentItem.IsPayoutService)
                    {
                        RunCheckNcpStatus();
                    }
                    else
                    {
                        UIDispatcher.LoadFinalPage(ClientServiceManager.ClientServices);
                    }
                });
            });
        }

        private void RunCheckNcpStatus()
        {
            UIDispatcher.StartTimer(190);
            // The second and third callbacks are both PayoutNotAllowed, so either outcome other
            // than allowed shows the same message.
            CheckNcpStatus(PayoutAllowed, PayoutNotAllowed, PayoutNotAllowed);
        }

        private void PayoutAllowed()
        {
            // Waits for the validation ad before opening the cashout page.
            ModuleContext.ClientServiceManager.WaitValidationAd();
            UIDispatcher.LoadPage("Cashout/CashoutPage");
        }
        
        private void PayoutNotAllowed()
        {
            ModuleContext.ClientServiceManager.WaitValidationAd();
            UIDispatcher.ShowInfoMessageBox(BusinessObjects.StatusCodes.PayoutNotAllowed, 20);
        }
    }
}
