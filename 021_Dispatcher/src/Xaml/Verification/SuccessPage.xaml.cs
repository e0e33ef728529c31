using Dispatcher.Controls;
using Dispatcher.Xaml.Verification.ViewModels;

namespace Dispatcher.Xaml.Verification
{
    /// <summary>
    /// The client is verified: the new limit is shown and the client goes back to the payment.
    /// </summary>
    public partial class SuccessPage : Page
    {
        public SuccessPage()
        {
            InitializeComponent();
            var viewModel = new SuccessPageViewModel();
            InitializeOnLoad = viewModel;
            DataContext = viewModel;
        }

        public override string PageArea => "Verification";
    }
}
