/*
 * Lists the client's paid payment batches and reopens the one the client picks. Initialize copies
 * PaidPaymentBatchCache for the session token into a bindable list and raises its change
 * notification by hand. OpenPaymentBatch passes the picked PaidPaymentBatch's id to LoadBatch. On
 * a background thread, LoadBatch shows the validation window, fetches the batch and records
 * MainPayId and the batch for later pages. It then opens the payments list, through the email
 * popup when the batch asks for one.
 */
using System.ComponentModel;
using System.Linq;
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Controls.Commands;
using Dispatcher.Helpers;
using Dispatcher.Xaml.PersonalArea.Helpers;
using Garvifen.BusinessObjects.Client;
using Garvifen.BusinessObjects.Exceptions;
using Utilities;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Xaml.PersonalArea.ViewModels
{
    public class KoshikPaidCodesPageViewModel: PersonalAreaBaseViewModel, IInitializableModel
    {
        public KoshikPaidCodesPageViewModel()
        {
            this.OpenPaymentBatch = new RelayCommand(this.Execute);
        }

        #region Implementation of IInitializableModel

        public RelayCommand OpenPaymentBatch { get; set; }

        public BindingList<PaidPaymentBatch> PaidPaymentBatchesSource { get; set; }

        public void Initialize()
        {
            // The auto-property setter does not notify, so the NotifyPropertyChanged call after
            // the assignment is needed for the binding to refresh.
            var paymentBatchesSource = PaidPaymentBatchCache.GetValue(PersonalAreaSession.Token)
                .ToList();

            this.PaidPaymentBatchesSource = new BindingList<PaidPaymentBatch>(paymentBatchesSource);
            this.NotifyPropertyChanged(nameof(this.PaidPaymentBatchesSource));
        }

        #endregion
        
        private void Execute(object obj)
        {
            // Anything other than a PaidPaymentBatch, null included, is ignored.
            if(obj is PaidPaymentBatch paidPaymentBatch)
                this.LoadBatch(paidPaymentBatch.PaymentBatchId);
        }

        private void LoadBatch(int code)
        {
            Run.OnBackgroundThread(() =>
            {
                try
                {
                    PageVM.Variables["code_text"] = code;
                    UIDispatcher.ShowValidationWindow();
                    using (var paymentsService = ModuleContext.ConnectionManager.PaymentsService)
                    {
                        // The service is disposed when the using block ends, after navigation or
                        // the not-found message has been started.
                        var paymentsBatch = paymentsService.GetPaymentBatch(code);

                        // True for a null batch, a null Payments list or an empty one:
                        // null?.IsEmpty() yields null, and null != false evaluates to true.
                        if (paymentsBatch?.Payments?.IsEmpty() != false)
                        {
                            ModuleContext.ClientServiceManager.WaitValidationAd();
                            UIDispatcher.ShowTextMessageBox(Garvifen.BusinessObjects.Uids.PaymentNotFound, 30);
                        }

                        else
                        {
                            if (paymentsBatch.LastMainPayId != null)
                            {
                                // The global MainPayId is written only when the batch has one, so
                                // an earlier value stays in place otherwise.
                                PageVM.ClientServiceManager.GlobalVariables.SetValue("MainPayId", paymentsBatch.LastMainPayId.Value);
                            }

                            PageVM.Variables["payment_batch"] = paymentsBatch;

                            if (paymentsBatch.NeedEnterEmail)
                            {
                                UIDispatcher.LoadEmailEnterPopup(email => this.LoadListPage());
                            }
                            else
                            {
                                this.LoadListPage();
                            }
                        }
                    }
                }
                catch (StatusCodeException ex)
                {
                    // StatusCodeException is caught ahead of the general handler and logged by
                    // message alone. Both handlers wait for the validation ad before showing the
                    // failure message.
                    PageVM.Logger.Error(ex.Message);
                    ModuleContext.ClientServiceManager.WaitValidationAd();
                    UIDispatcher.ShowValidationFailedMessage();
                }
                catch (System.Exception ex)
                {
                    PageVM.Logger.Error(ex.Message, ex);
                    ModuleContext.ClientServiceManager.WaitValidationAd();
                    UIDispatcher.ShowValidationFailedMessage();
                }

            });
        }

        private void LoadListPage()
        {
            // The ad wait happens on the calling thread, and only LoadPage is posted to the UI
            // thread.
            ModuleContext.ClientServiceManager.WaitValidationAd();
            Run.OnUiThread(this, () =>
            {
                UIDispatcher.LoadPage("PaymentBatch/PaymentsList");
            });
        }
    }
}
