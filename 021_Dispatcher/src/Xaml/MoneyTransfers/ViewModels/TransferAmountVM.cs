/*
 * Backs the transfer amount step. When need_pay is "1", Next runs the payment flow. Otherwise it
 * marks process_transfer and starts requisites validation. The payment flow shows the validation
 * window and works on a background thread: start, then confirm, then it sets each service's sums,
 * pays, delivers each payment and opens the success page. Uninitialize drops the cached command so
 * the next access builds a fresh one.
 */
using System.Windows.Input;
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Controls.Commands;
using Dispatcher.Helpers;
using Dispatcher.Xaml.NCP.ViewModels;
using Interfaces.ClientService;
using Interfaces.PaymentReceiver;
using Utilities;
using Garvifen.BusinessObjects.Validation;
using System;
using System.Threading;

namespace Dispatcher.Xaml.MoneyTransfers.ViewModels
{
    public class TransferAmountVM : NcpBase, IUninitializableModel
    {
        private ICommand _nextCommand;
        private IPaymentsReceiver _paymentsReceiver;

        public IClientService ClientService
        {
            get
            {
                return ClientServiceManager.CurrentItem;
            }
        }

        public ICommand NextCommand
        {
            get
            {
                return _nextCommand ?? (_nextCommand = new RelayCommand(ExecuteNext));
            }
        }

        protected IPaymentsReceiver PaymentsReceiver
        {
            // Resolved through DependencyManager on first access and cached afterwards.
            get { return _paymentsReceiver ?? (_paymentsReceiver = DependencyManager.Resolve<IPaymentsReceiver>()); }
        }

        public void Uninitialize()
        {
            _nextCommand = null;
        }

        private void ExecuteNext(object o)
        {
            // need_pay is compared as the string "1".
            if (Variables.HasVariable<string>("need_pay", 1.ToString()))
            {
                PayNcp();
            }
            else
            {
                // Stored as the string "1" before validation begins.
                UserVariables["process_transfer"] = 1.ToString();
                RequisitesValidator.BeginValidate();
            }
        }

        private void PayNcp()
        {
            UIDispatcher.ShowValidationWindow();
            Run.OnBackgroundThread(() =>
            {
                // Confirmation runs only from the start step's completion callback, so the two
                // always run in that order.
                StartNcp(CreateInStartNcpArgs(), () =>
                {
                    ConfirmNcp(CreateInConfirmNcpArgs(), () =>
                    {
                        try
                        {
                            foreach (var service in ClientServiceManager.ClientServices)
                            {
                                // Each service's cash and total are set to its sum with commission
                                // before paying. For example, 101.50 sets both to 101.50.
                                service.UserMoneyCash = service.TotalCashSum = service.PaySumWithCommission;
                            }

                            // Payment goes through ModuleContext.PaymentsReceiver, while delivery
                            // below uses the lazily resolved PaymentsReceiver property.
                            ModuleContext.PaymentsReceiver.PayClientServices();
                            foreach (var service in ClientServiceManager.ClientServices)
                            {
                                PaymentsReceiver.DeliverCurrentPayment(service);
                            }
                        }
                        catch (Exception e)
                        {
                            // Any exception from paying or delivering is logged, the validation
                            // error is shown, and the method returns without navigating.
                            Logger.Error(e.Message, e);
                            UIDispatcher.ShowValidationErrorMessage();
                            return;
                        }

                        // Reached only after every service was paid and delivered without an
                        // exception.
                        UIDispatcher.LoadPage("MoneyTransfers/TransferSentSuccessfully");
                    });
                }, true);
            }, 2, ThreadPriority.Normal);
        }
    }
}
