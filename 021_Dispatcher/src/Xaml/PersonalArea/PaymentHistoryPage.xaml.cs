using Dispatcher.Controls;
using Dispatcher.Xaml.PersonalArea.ViewModels;

namespace Dispatcher.Xaml.PersonalArea
{
    /// <summary>
    /// The client's payments month by month; a payment is made again from here.
    /// </summary>
    public partial class PaymentHistoryPage : Page
    {
        public PaymentHistoryPage()
        {
            InitializeComponent();
            var viewModel = new PaymentHistoryPageViewModel();
            InitializeOnLoad = viewModel;
            DataContext = viewModel;
        }
    }
}
