/*
 * A page listing the batch payments; one PaymentsListViewModel instance serves as both
 * InitializeOnLoad and DataContext.
 */
namespace Dispatcher.Xaml.PaymentBatch
{
    using Controls;

    using Dispatcher.Xaml.PaymentBatch.ViewModels;

    public partial class PaymentsList : Page
    {
        public PaymentsList()
        {
            this.InitializeComponent();
            this.InitializeOnLoad = new PaymentsListViewModel();
            this.DataContext = this.InitializeOnLoad;
        }
    }
}
