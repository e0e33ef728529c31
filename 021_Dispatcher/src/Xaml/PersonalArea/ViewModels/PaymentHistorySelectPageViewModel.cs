/*
 * Chooses between two pages. The payment history page is opened through WrapToLoadingWindow with
 * PaymentsCache, which PaymentHistoryPageViewModel.Initialize reads. The payment status entry page
 * is opened directly.
 */
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Controls.Commands;
using Dispatcher.Helpers;
using Dispatcher.Xaml.PersonalArea.Helpers;
using Garvifen.BusinessObjects.Client;

namespace Dispatcher.Xaml.PersonalArea.ViewModels
{
    public class PaymentHistorySelectPageViewModel : PersonalAreaBaseViewModel
    {
        public PaymentHistorySelectPageViewModel()
        {
            this.LoadPaymentHistoryPageCommand = new RelayCommand(this.LoadPaymentHistoryPageCommandExecute);
        }

        public RelayCommand LoadPaymentHistoryPageCommand { get; set; }

        /// <summary>
        /// Created in the property initializer, so it exists before the constructor body runs, and
        /// it passes no cache.
        /// </summary>
        public RelayCommand LoadPaymentStatusCommand { get; set; } = new RelayCommand(o => UIDispatcher.LoadPage(PersonalAreaPages.PaymentStatusEnterPage));

        private void LoadPaymentHistoryPageCommandExecute(object o) => this.WrapToLoadingWindow(PaymentsCache, 
                () => UIDispatcher.LoadPage(PersonalAreaPages.PaymentHistoryPage));
    }
}
