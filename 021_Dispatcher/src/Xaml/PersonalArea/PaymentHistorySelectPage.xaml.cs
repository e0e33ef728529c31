using Dispatcher.Controls;
using Dispatcher.Xaml.PersonalArea.ViewModels;

namespace Dispatcher.Xaml.PersonalArea
{
    /// <summary>
    /// Choice between the payment history and the status of one payment.
    /// </summary>
    public partial class PaymentHistorySelectPage : Page
    {
        public PaymentHistorySelectPage()
        {
            InitializeComponent();
            var viewModel = new PaymentHistorySelectPageViewModel();
            DataContext = viewModel;
        }
    }
}
