/*
 * Looks up a payment by the number typed on the PaymentInfo page and routes to the page that
 * matches what the server returns. NextClick stores the number in Variables and runs the lookups
 * on a background thread behind a validation window. LoadPayment asks the payments service for the
 * payments and picks the result, refund, service or print page. If it finds nothing or fails,
 * LoadEncashmentCheck treats the same number as an encashment id and offers its check for
 * printing. When both return false, the dialog is closed and an info message is shown.
 */
using System;
using System.Linq;
using System.Windows;
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Controls.Base;
using Dispatcher.Commands;
using Dispatcher.Helpers;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.ClientPayment;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Verification;
using Garvifen.BusinessObjects.Payments;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Service;
using Garvifen.TerminalServer.PaymentsService;
using Garvifen.BusinessObjects.Exceptions;
using Utilities;


namespace Dispatcher.Xaml.InfoPages
{
    /// <summary>
    /// Interaction logic for PaymentInfo.xaml
    /// </summary>
    public partial class PaymentInfoShow : Page
    {
        /// <summary>
        /// Backs EncashmentCheck and is set only by LoadEncashmentCheck.
        /// </summary>
        private string _encashmentCheck;

        public PaymentInfoShow()
        {
            InitializeComponent();
        }

        public Interfaces.ClientService.IRefundContext RefundContext
        {
            get
            {
                // Resolved from DependencyManager on first access and cached for later calls.
                return this._refundContext ?? (this._refundContext = DependencyManager.Resolve<Interfaces.ClientService.IRefundContext>());
            }
        }
        Interfaces.ClientService.IRefundContext _refundContext;

        public string EncashmentCheck
        {
            get { return _encashmentCheck; }
            private set
            {
                // Skipping equal values avoids raising PropertyChanged when nothing changed.
                if (value == _encashmentCheck)
                {
                    return;
                }
                _encashmentCheck = value;
                NotifyPropertyChanged("EncashmentCheck");
            }
        }

        private void NextClick(object sender, RoutedEventArgs e)
        {
            // Nothing happens until the number input reports itself complete.
            if (PaymentNumberEnter.IsComplete)
            {
                UIDispatcher.ShowValidationWindow();
                // Both loaders read the number back from this key rather than from the control.
                Variables["paymentID"] = PaymentNumberEnter.Text;
                Run.OnBackgroundThread(
                    () =>
                    {
                        // The order matters: the encashment check is tried only when LoadPayment
                        // returns false, that is, when no payment was found or the lookup threw.
                        if (this.LoadPayment()) return;
                        if(this.LoadEncashmentCheck()) return;
                        UIDispatcher.CloseDialogWindow();
                        UIDispatcher.ShowInfoMessageBox(2449, 10, true);
                    }, 2);
            }
        }

        private bool LoadPayment()
        {
            try
            {
                var paymentId = Variables.ValueFor<string>("paymentID");

                using (IPaymentsService service = ModuleContext.ConnectionManager.PaymentsService)
                {
                    PaymentsResponse response = service.GetPaymentsZip(paymentId);

                    // An empty result falls through to return false, letting the caller try the
                    // encashment check.
                    if(response.Payments.Any())
                    {
                        var payment = response.Payments.FirstOrDefault();
                        // Only the first payment decides the route, though every page gets the
                        // whole list; status code 27 goes to PaymentInfoResult along with the
                        // verification data.
                        if (payment.StatusCodeId == 27)
                        {
                            UIDispatcher.LoadPage<InfoPages.ParameterModels.PaymentInfoResultModel>(@"InfoPages/PaymentInfoResult", new ParameterModels.PaymentInfoResultModel()
                            {
                                Payments = response.Payments,
                                Verification = response.Verification
                            });
                            return true;
                        }

                        if (payment != null && payment.Id == 111111111111111L)
                        {
                            PaymentHelper.LoadService(payment, true);
                            return true;
                        }
                        // A payment whose status is in CancelStatusCodes and that has a receipt is
                        // added to the shared refund context, and the refund summary page is
                        // opened.
                        if (payment != null && payment.StatusCodeId != null && 
                            BusinessObjects.StatusCodesGroups.CancelStatusCodes.Contains(payment.StatusCodeId.Value) 
                            && !String.IsNullOrEmpty(payment.Receipt))
                        {
                            this.RefundContext.PayId = payment.Id;
                            this.RefundContext.RefundedPayments.Add(payment);
                            UIDispatcher.LoadPage(@"InfoPages/Refund/RefundSummary", false, false, true, null, null, true);
                            return true;
                        }
                        if (payment != null && !String.IsNullOrEmpty(payment.Receipt))
                        {
                            // A missing IsDuplicateReceipt counts as a duplicate.
                            var checkType = payment.IsDuplicateReceipt.GetValueOrDefault(true) ? CheckType.Duplicate : CheckType.First;
                            var prm = new Xaml.MultiplyServices.ParameterModels.PrintPaymentsModel()
                            {
                                Payments = response.Payments,
                                CheckType = checkType,
                                IsPaymentInfo = true
                            };
                            UIDispatcher.LoadPage<Xaml.MultiplyServices.ParameterModels.PrintPaymentsModel>(@"MultiplyServices/PaymentSummary",
                                prm);
                        }
                        else
                        {
                            // Payments without a receipt go to the error result page, whose view
                            // model decides whether reprint and pay-again are offered.
                            UIDispatcher.LoadPage<InfoPages.ParameterModels.PaymentInfoResultModel>(@"InfoPages/ErrorPaymentInfoResult", new ParameterModels.PaymentInfoResultModel()
                            {
                                Payments = response.Payments,
                                Verification = response.Verification
                            });
                        }
                        // Reached after either the print branch or the error branch, so any
                        // non-empty result ends the search.
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and turned into false, so the caller moves on to the
                // encashment check.
                BaseContentControl.Logger.Error(ex.Message, ex);
            }
            return false;
        }

        private bool LoadEncashmentCheck()
        {
            try
            {
                var paymentId = Variables.ValueFor<string>("paymentID");
                // Cleared first so that a failed lookup leaves no check from an earlier search.
                this.EncashmentCheck = null;
                // A number that is not a valid Int64 throws here and ends in the generic catch,
                // which returns false.
                long id = Convert.ToInt64(paymentId);

                using (IPaymentsService service = ModuleContext.ConnectionManager.PaymentsService)
                {
                    this.EncashmentCheck = service.GetEncashmentCheck(id);
                    if (!string.IsNullOrEmpty(this.EncashmentCheck))
                    {
                        UIDispatcher.ShowPrintEncashmentCheckMessageBox(
                            2440, this.EncashmentCheck);
                        return true;
                    }
                }
            }
            catch (StatusCodeException ex)
            {
                // Status code failures are logged by message only, without the exception object.
                BaseContentControl.Logger.Error(ex.Message);
            }
            catch (Exception ex)
            {
                BaseContentControl.Logger.Error(ex.Message, ex);
            }
            return false;
        }
    }
}
