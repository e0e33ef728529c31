/*
 * Looks up a payment by the number the user enters and shows its outcome. NextCommand stays
 * disabled until PayId has a value. Execute then requests the payment status through the
 * loading-window wrapper. The callback picks one of three results: a pending-or-missing message, a
 * plain success message when there is no receipt, or the payment summary page for printing the
 * receipt.
 */
using System.Collections.Generic;
using Dispatcher.Controls;
using Dispatcher.Controls.Commands;
using Dispatcher.Helpers;
using Dispatcher.Commands;
using Dispatcher.Xaml.MultiplyServices.ParameterModels;
using Garvifen.BusinessObjects.KioskApi.Contracts.Requests.ClientPayment;

namespace Dispatcher.Xaml.PersonalArea.ViewModels
{
    /// <summary>
    /// Логіка: PaymentStatusEnterPageViewModel
    /// </summary> 
    public class PaymentStatusEnterPageViewModel : PersonalAreaBaseViewModel
    {
        private long? _payId;

        public RelayCommand NextCommand { get; set; }

        public PaymentStatusEnterPageViewModel()
        {
            // The second lambda is the can-execute check, so Execute runs, and PayId.Value is
            // read, only while a number has been entered.
            NextCommand = new RelayCommand((_) =>
            {
                Execute(_);
            }, (_) =>
            {
                return PayId.HasValue;
            });
        }

        private void Execute(object obj)
        {
            WrapToLoadingWindow(
                longTermFunc: () =>
                {
                    return
                        ApiClient.PaymentStatus(
                            new PaymentIdRequest
                            {
                                PaymentId = PayId.Value
                            });
                }, completeCallback: response =>
                {
                    // The null-conditional covers a null response; a response with no Payment
                    // falls through to the pending-or-missing message at the end.
                    if (response?.Data.Payment != null)
                    {
                        // A payment without receipt text has nothing to print, so only the success
                        // message is shown.
                        if (string.IsNullOrEmpty(response.Data.Payment.Receipt))
                        {
                            UIDispatcher.ShowTextMessageBox("Платіж успішно проведено", 15);
                            return;
                        }

                        // A null IsDuplicateReceipt counts as true: null or true gives Duplicate,
                        // and only false gives Single.
                        Commands.CheckType type = response.Data.Payment.IsDuplicateReceipt ?? true ? CheckType.Duplicate : CheckType.Single;

                        PrintPaymentsModel paramsModel = new PrintPaymentsModel
                        {
                            Payments = new List<Garvifen.BusinessObjects.Payments.Payment> { response.Data.Payment },
                            CheckType = type
                        };

                        // The summary page receives the one payment wrapped in a list, together
                        // with the chosen check type.
                        UIDispatcher.LoadPage("MultiplyServices/PaymentSummary", paramsModel, false, false, true);
                        return;
                    }

                    UIDispatcher.ShowTextMessageBox("Платіж в обробці або не існує", 15);
                });
        }


        public long? PayId
        {
            get { return _payId; }
            set
            {
                // Equal values return early, so bindings are notified only on a real change.
                if (_payId == value)
                    return;
                _payId = value;
                NotifyPropertyChanged("PayId");
            }
        }
    }

}
