/*
 * Lists the client's payment batch codes and opens the one the client picks. Initialize copies the
 * batch cache entry for the session token into a bindable list. The OpenPaymentBatch command
 * passes the picked item's batch id to LoadBatch. On a background thread, LoadBatch shows the
 * validation window, fetches the batch and stores it in PageVM.Variables. A batch with payments
 * leads, after an optional email popup, to LoadListPage. A missing or empty batch, or any
 * exception, ends with the validation ad wait and a message instead.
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
    public class KoshikCodesPageViewModel: PersonalAreaBaseViewModel, IInitializableModel
    {
        public KoshikCodesPageViewModel()
        {
            this.OpenPaymentBatch = new RelayCommand(this.Execute);
        }

        #region Implementation of IInitializableModel

        public RelayCommand OpenPaymentBatch { get; set; }

        public BindingList<PaymentBatchCode> PaymentBatchesSource { get; set; }

        public void Initialize()
        {
            // The auto-property setter raises no change event, so the explicit notify after the
            // assignment is what makes the bound view pick up the new list.
            var paymentBatchesSource = PaymentBatchCache.GetValue(PersonalAreaSession.Token)
                .ToList();

            this.PaymentBatchesSource = new BindingList<PaymentBatchCode>(paymentBatchesSource);
            this.NotifyPropertyChanged(nameof(this.PaymentBatchesSource));
        }

        #endregion
        
        private void Execute(object obj)
        {
            // A parameter of any other type, null included, does nothing.
            if(obj is PaymentBatchCode paymentBatchCode)
                this.LoadBatch(paymentBatchCode.PaymentBatchId);
        }

        private void LoadBatch(int code)
        {
            Run.OnBackgroundThread(() =>
            {
                try
                {
                    // The code goes into PageVM.Variables before the service call, so it is set
                    // even if the fetch fails.
                    PageVM.Variables["code_text"] = code;
                    UIDispatcher.ShowValidationWindow();
                    // The using block disposes the service once the branch below finishes, the
                    // popup and list-page calls included.
                    using (var paymentsService = ModuleContext.ConnectionManager.PaymentsService)
                    {
                        var paymentsBatch = paymentsService.GetPaymentBatch(code);

                        // Null-propagation makes this true for a null batch, a null Payments list
                        // or an empty one, because null?.IsEmpty() gives null and null != false is
                        // true.
                        if (paymentsBatch?.Payments?.IsEmpty() != false)
                        {
                            ModuleContext.ClientServiceManager.WaitValidationAd();
                            UIDispatcher.ShowTextMessageBox(Garvifen.BusinessObjects.Uids.PaymentNotFound, 30);
                        }

                        else
                        {
                            PageVM.Variables["payment_batch"] = paymentsBatch;

                            if (paymentsBatch.LastMainPayId != null)
                            {
                                PageVM.ClientServiceManager.GlobalVariables.SetValue("MainPayId", paymentsBatch.LastMainPayId.Value);
                            }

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
                    // The StatusCodeException handler has to come before the general one; it logs
                    // only the message, while the general handler also logs the exception object.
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
            // The ad wait runs on whichever thread calls this method; only the page switch is
            // marshalled to the UI thread.
            ModuleContext.ClientServiceManager.WaitValidationAd();
            Run.OnUiThread(this, () =>
            {
                UIDispatcher.LoadPage("PaymentBatch/PaymentsList");
            });
        }
        
    }
}
