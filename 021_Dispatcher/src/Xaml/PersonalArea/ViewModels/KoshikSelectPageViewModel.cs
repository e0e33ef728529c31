/*
 * Offers two commands that each hand a cache and a page-loading action to WrapToLoadingWindow. One
 * uses PaidPaymentBatchCache for the paid codes page, the other PaymentBatchCache for the
 * codes-to-pay page.
 */
using Dispatcher.Context;
using Dispatcher.Controls.Commands;
using Dispatcher.Helpers;
using Dispatcher.Xaml.PersonalArea.Helpers;
using Garvifen.BusinessObjects.Client;

namespace Dispatcher.Xaml.PersonalArea.ViewModels
{
    public class KoshikSelectPageViewModel : PersonalAreaBaseViewModel
    {
        public KoshikSelectPageViewModel()
        {
            this.LoadPaidCodesPageCommand = new RelayCommand(this.LoadPaidCodesPageCommandExecute);
            this.LoadCodesToPayCommand = new RelayCommand(this.LoadCodesToPayCommandExecute);
        }

        public RelayCommand LoadCodesToPayCommand { get; set; }

        public RelayCommand LoadPaidCodesPageCommand { get; set; }

        private void LoadPaidCodesPageCommandExecute(object obj)
        {
            // PaidPaymentBatchCache is the cache that KoshikPaidCodesPageViewModel.Initialize
            // later reads by session token.
            this.WrapToLoadingWindow(
                PaidPaymentBatchCache, 
                () => UIDispatcher.LoadPage(PersonalAreaPages.KoshikPaidCodesPage));
        }

        private void LoadCodesToPayCommandExecute(object obj)
        {
            // PaymentBatchCache is the cache that KoshikCodesPageViewModel.Initialize reads.
            this.WrapToLoadingWindow(
                PaymentBatchCache,
                () => UIDispatcher.LoadPage(PersonalAreaPages.KoshikCodesPage));
        }
    }
}
