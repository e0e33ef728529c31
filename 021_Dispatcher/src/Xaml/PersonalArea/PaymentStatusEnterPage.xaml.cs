using Dispatcher.Controls;
using Dispatcher.Xaml.PersonalArea.ViewModels;

namespace Dispatcher.Xaml.PersonalArea
{
    /// <summary>
    /// The client enters the number of a payment to see its status.
    /// </summary>
    public partial class PaymentStatusEnterPage : Page
    {
        public PaymentStatusEnterPage()
        {
            InitializeComponent();
            var viewModel = new PaymentStatusEnterPageViewModel();
            DataContext = viewModel;
        }
    }
}
