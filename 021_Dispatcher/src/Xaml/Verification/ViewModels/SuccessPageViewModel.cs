/*
 * Backs the page shown after a successful verification. For a new payment, Initialize fetches
 * limits for all client services and applies them. On success it reports the verification passed;
 * otherwise it goes back and shows message 2191. BackToPaymentCommand either loads the paid
 * receipts of an existing payment in the background for the summary page, or revalidates services
 * and returns to the payment flow.
 */
using System;
using System.Linq;
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Controls.Commands;
using Dispatcher.Helpers;
using Dispatcher.Xaml.MultiplyServices.ParameterModels;
using Interfaces;
using Interfaces.ClientService;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.ClientPayment;
using Garvifen.TerminalServer.PaymentsService;
using Utilities;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Xaml.Verification.ViewModels
{
    public class SuccessPageViewModel
        : PageVM
        , IInitializableModel
    {
        #region Fields

        private IVerificationProcess _verificationProcess;

        #endregion

        #region Properties

        public bool IsVerificationForAnExistingPayment => _verificationProcess.VerificationForAnExistingPayment;

        #endregion

        #region Constructor

        public SuccessPageViewModel()
        {
            BackToPaymentCommand = new RelayCommand(Execute);
            _verificationProcess = DependencyManager.Resolve<IVerificationProcess>();
        }

        #endregion

        public decimal TotalPayMax => ClientServiceContext.VerificationInfo.TotalPayMax;

        public void Initialize()
        {
            // Raised first so the page reflects the mode even when the early return below is
            // taken.
            NotifyPropertyChanged(nameof(IsVerificationForAnExistingPayment));

            if (_verificationProcess.VerificationForAnExistingPayment)
            {
                return;
            }

            WrapToLoadingWindow(
                () => _verificationProcess.GetLimits(ClientServiceManager.ClientServices),
                response =>
                {
                    UIDispatcher.CloseDialogWindow();
                    var result = _verificationProcess.HandleSetVerificationLimits(response);

                    // TotalPayMax is re-read after the limits are applied, whatever the outcome.
                    NotifyPropertyChanged(nameof(TotalPayMax));

                    if (result)
                    {
                        _verificationProcess.Passed();
                        return;
                    }

                    // On failure the user is sent back first, and then message 2191 is shown.
                    Execute(this);
                    UIDispatcher.ShowTextMessageBox(2191, 30, true);
                });
        }

        #region Methods

        #region Command

        public RelayCommand BackToPaymentCommand { get; }

        private void Execute(object obj)
        {
            if (_verificationProcess.VerificationForAnExistingPayment)
            {
                // The existing-payment branch shows the validation window and finishes on a
                // background thread.
                UIDispatcher.ShowValidationWindow();

                Run.OnBackgroundThread(() =>
                {
                    string paymentId = Variables.ValueFor<string>("paymentID");

                    try
                    {
                        using IPaymentsService paymentsService = ModuleContext.ConnectionManager.PaymentsService;

                        PaymentsResponse payments = paymentsService.GetPaymentsZip(paymentId);
                        if (payments.Payments.Any())
                        {
                            // A payment without the duplicate flag is treated as a duplicate
                            // receipt.
                            var checkType = payments.Payments.First().IsDuplicateReceipt.GetValueOrDefault(true)
                                ? Commands.CheckType.Duplicate
                                : Commands.CheckType.Primary;

                            var parameters = new PrintPaymentsModel
                            {
                                Payments = payments.Payments,
                                CheckType = checkType,
                                IsPaymentInfo = true
                            };

                            UIDispatcher.LoadPage("MultiplyServices/PaymentSummary", parameters);
                            return;
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Error(e.Message, e);
                    }

                    // Reached both when no payments came back and when the lookup threw.
                    UIDispatcher.ShowInfoMessageBox(2449);
                }, priority: System.Threading.ThreadPriority.Normal);

                return;
            }

            // Limits are refreshed before choosing where to return, so the next page sees updated
            // PayMin and PayMax.
            RevalidateServicesWithGatewayPayMax();

            //Это нужно если мы с экрана ошибки ухватились за возможных плательщиков и нашли нужного, чтобы сразу обратно перейти в реквизиты
            if (ClientServiceManager.ClientServices.Any(r => r.PayId != 0) ||
                ClientServiceContext.IsPaymentPaused) //При латке на экране возобновления за возможными клиентами при верификации мы не ищем, мы просто в реквизиты возвращаемся
            {
                UIDispatcher.LoadPaymentReceivePage();
                return;
            }

            // The page name is read from the Verification.InitialPage variable.
            UIDispatcher.LoadPage(ClientServiceContext.AllVariables.ValueFor<string>("Verification.InitialPage"));
        }

        private void RevalidateServicesWithGatewayPayMax()
        {
            // Selects services not yet validated as verified that carry gateway_pay_max_override
            // and lack the dont_revalidate_on_verification marker.
            var servicesToRevalidate = ClientServiceManager.ClientServices
                .Where(s => !s.HasVerifiedValidation
                            && s.Variables.FirstOrDefault(v => v.Name == "gateway_pay_max_override") != null
                            && s.Variables.All(v => v.Name != "dont_revalidate_on_verification"))
                .ToList();
            
            if (servicesToRevalidate.Any())
            {
                UIDispatcher.ShowValidationWindow();
                foreach (IClientService clientService in servicesToRevalidate)
                {
                    RequisitesValidator.Validate(clientService);
                    var payMin = clientService.Variables.FirstOrDefault(v => v.Name == "pay_min_override");
                    var payMax = clientService.Variables.FirstOrDefault(v => v.Name == "pay_max_override");
                    
                    // PayMax priority is pay_max_override, then gateway_pay_max_override, then
                    // client_pay_max_balance; for example, with only the gateway and balance
                    // variables, the gateway value wins.
                    payMax = payMax ?? clientService.Variables.FirstOrDefault(v => v.Name == "gateway_pay_max_override");
                    var balanceMin = clientService.Variables.FirstOrDefault(v => v.Name == "client_pay_max_balance");
                    payMax = payMax ?? balanceMin;
                    
                    // An absent or empty variable leaves the service's existing limit unchanged.
                    if (payMin != null && payMin.HasValue)
                    {
                        clientService.Service.Service.PayMin = payMin.ToNullableDecimal();
                    }
                    
                    if (payMax != null && payMax.HasValue)
                    {
                        clientService.Service.Service.PayMax = payMax.ToNullableDecimal();
                    }
                }

                // Validation results are awaited before the validation window is closed.
                ModuleContext.ClientServiceManager.WaitValidationAd();
                UIDispatcher.CloseDialogWindow();
            } 
        }

        #endregion
        #endregion
    }

}
