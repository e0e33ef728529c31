/*
 * A page where the user types a batch code and the matching payment batch is loaded into the
 * client service context. The GetBatch command is enabled once the code box is complete. LoadBatch
 * fetches the batch on a background thread. It caches the batch and its code in Variables, so
 * repeating the same code reuses it. LoadServices turns each payment into a client service.
 * Unknown services are published in the global variables. LoadListPage then opens either the
 * payment method chooser or the payments list, after an optional email popup.
 */
namespace Dispatcher.Xaml.PaymentBatch
{
    using System;
    using System.Windows;

    using Controls.Base;
    using Controls.Commands;

    using Dispatcher.Context;
    using Dispatcher.Controls;
    using Dispatcher.Extensions;
    using Dispatcher.Helpers;

    using Garvifen;
    using Garvifen.BusinessObjects;
    using Garvifen.BusinessObjects.Exceptions;
    using Garvifen.BusinessObjects.Payments;
    using Garvifen.BusinessObjects.Service;
    using Garvifen.TerminalServer.PaymentsService;

    using Utilities;
    using Utilities.ExtensionHelpers;

    using Exception = System.Exception;

    /// <summary>
    /// Логика взаимодействия для Enter.xaml
    /// </summary>
    public partial class Enter : Page
    {
        private RelayCommand _getBatchCommand;

        public Enter()
        {
            this.InitializeComponent();
            // The client service context is cleared when the page is constructed, so services left
            // from an earlier flow are not carried into this batch.
            ModuleContext.ClientServiceContext.ClearContext();
        }

        /// <summary>
        /// The command is created on first access and the same instance is returned afterwards, so
        /// repeated bindings share one command.
        /// </summary>
        public RelayCommand GetBatchCommand => this._getBatchCommand ??
               (this._getBatchCommand = new RelayCommand(this.GetBatchExecute, this.CanExecuteGetBatchCommand));

        private bool CanExecuteGetBatchCommand(object o)
        {
            // The command can run only after the code box reports a complete code.
            return this.CodeBox.IsComplete;
        }

        private void GetBatchExecute(object o)
        {
            this.LoadBatch(this.CodeBox.Text);
        }

        /// <summary>
        /// The whole load runs off the UI thread. Screens are shown through UIDispatcher, and the
        /// list page is opened through Run.OnUiThread in LoadListPage.
        /// </summary>
        private void LoadBatch(string codeText) => Run.OnBackgroundThread(() =>
        {
            try
            {
                UIDispatcher.ShowValidationWindow();
                using (var paymentsService = this.ConnectionManager.PaymentsService)
                {
                    PaymentsBatch paymentsBatch;
                    // The batch is fetched again only if the entered code differs from the stored
                    // "code_text" or no "payment_batch" is stored. Entering the same code again
                    // skips the service call and uses the cached batch.
                    if (Variables["code_text"]?.ToString() != codeText || !this.Variables.HasNotNullVariable("payment_batch"))
                    {
                        // The context is cleared before building services for a new batch, so
                        // services from the previous batch are not mixed in.
                        this.ClientServiceContext.ClearContext();
                        // A non-numeric or out-of-range code makes Convert.ToInt32 throw
                        // FormatException or OverflowException. The general catch below handles
                        // these with the validation-failed message.
                        var batchId = Convert.ToInt32(codeText);

                        this.Variables["code_text"] = codeText;
                        BaseContentControl.Logger.Info($"Введений код кошика: code_text = {codeText}.");
                        paymentsBatch = paymentsService.GetPaymentBatch(batchId);

                        // A null batch, a batch with null Payments and a batch with no payments
                        // are handled alike. The message is shown and the method returns before
                        // anything is stored under "payment_batch".
                        if (paymentsBatch?.Payments?.IsEmpty() ?? true)
                        {
                            ModuleContext.ClientServiceManager.WaitValidationAd();
                            UIDispatcher.ShowTextMessageBox(1665, 30, true);
                            return;
                        }

                        this.LoadServices(paymentsBatch.Payments);
                        Variables["payment_batch"] = paymentsBatch;
                        this.ClientServiceManager.GlobalVariables.SetValue("payment_batch", paymentsBatch);

                        // MainPayId is written only when the batch carries a LastMainPayId.
                        // Otherwise the global value is left untouched.
                        if (paymentsBatch.LastMainPayId != null)
                        {
                            this.ClientServiceManager.GlobalVariables.SetValue("MainPayId", paymentsBatch.LastMainPayId.Value);
                        }
                    }
                    else
                    {
                        paymentsBatch = (PaymentsBatch)Variables["payment_batch"];
                    }
                    // When the batch needs an email, the list page is opened from the popup
                    // callback rather than right away. The entered email is not used here.
                    if (paymentsBatch.NeedEnterEmail)
                    {
                        UIDispatcher.LoadEmailEnterPopup(
                            (email) =>
                            {
                                this.LoadListPage();
                            });
                        return;
                    }
                    this.LoadListPage();
                }
            }
            catch (ArgumentNullException)
            {
                // Handled with the same wait and message as an empty batch.
                ModuleContext.ClientServiceManager.WaitValidationAd();
                UIDispatcher.ShowTextMessageBox(1665, 30, true);
            }
            catch (StatusCodeException ex)
            {
                // Only the message is logged here, while the general catch also logs the exception
                // itself.
                Logger.Error(ex.Message);
                ModuleContext.ClientServiceManager.WaitValidationAd();
                UIDispatcher.ShowValidationFailedMessage();
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
                ModuleContext.ClientServiceManager.WaitValidationAd();
                UIDispatcher.ShowValidationFailedMessage();
            }
        });

        /// <summary>
        /// Each payment is matched to its service by ServiceID. Found services become user-selected
        /// client services priced at PayAmount. The price stays fixed unless AllowEditSum is true;
        /// a null value counts as false. Services whose amount fails IsMoneyAmountValid are still
        /// added, but deselected and marked invalid. Payments with no service info are collected
        /// into "PaymentBatchNotFoundServices".
        /// </summary>
        private void LoadServices(System.Collections.Generic.IEnumerable<Payment> payments)
        {
            var unknowPayments = new System.Collections.Generic.List<Payment>();
            // The item that was current before loading is captured here, so it can be told apart
            // from the services added below.
            var prevClientService = this.ClientServiceManager.CurrentItem;
            foreach (var payment in payments)
            {
                var serviceInfo = DBContext.ServiceManager.GetServiceInfo(payment.ServiceID);
                if (serviceInfo != null)
                {
                    var clientService = this.ClientServiceManager.CreateVariable(serviceInfo);
                    clientService.SetFixedPrice(payment.PayAmount);
                    if (payment.AllowEditSum.GetValueOrDefault())
                    {
                        clientService.IsFixedPrice = false;
                    }
                    clientService.IsUserSelected = true;
                    clientService.PaymentSource = PaymentSource.PaymentBatch;
                    clientService.UtmTags = payment.UtmTags;
                    clientService.FillServiceVariable(payment.Properties);
                    clientService.PaymentBatchId = payment.PaymentBatchId;
                    clientService.PaymentBatchDataId = payment.PaymentBatchDataId;
                    clientService.IsPaidBefore = payment.IsPaidBefore;
                    clientService.LastPayId = payment.LastPayId;

                    if (!clientService.IsMoneyAmountValid())
                    {
                        clientService.IsUserSelected = false;
                        clientService.IsMarkedAsInvalid = true;
                    }

                    this.ClientServiceManager.AddVariable(clientService);
                }
                else
                    unknowPayments.Add(payment);
            }

            // Example: with the earlier item and two added services the count is 3, so the earlier
            // item is removed. If no service was added and only that item exists, the count is 1
            // and it stays.
            if (this.ClientServiceManager.ClientServices.Count > 1)
            {
                ModuleContext.ClientServiceManager.RemoveVariable(prevClientService);
            }

            // The batch flag is set even when every payment was unknown.
            ClientServiceContext.IsBatchContext = true;
            this.ClientServiceManager.GlobalVariables.SetValue("PaymentBatchNotFoundServices", unknowPayments);
        }

        private void LoadListPage()
        {
            // With the common pay method, this method is stored as "PageNextAction" and the
            // payment method chooser is opened instead of the list.
            if (ModuleContext.ClientServiceContext.PayMethod == PaymentMethod.Common.GetId())
            {
                this.ClientServiceManager.GlobalVariables.SetValue("PageNextAction", new Action(this.LoadListPage));
                UIDispatcher.LoadPage("MultiplyServices/ChoosePaymentMethod", true);
            }
            else
            {
                // Only the list page load is marshalled to the UI thread, because LoadBatch calls
                // this method from a background thread.
                Run.OnUiThread(
                    this,
                    () =>
                    {
                        UIDispatcher.LoadPage("PaymentBatch/PaymentsList", false, shouldShowPreviousLastPageInSequence: true);
                    });
            }
        }
    }
}
