using Dispatcher.Controls;
using Dispatcher.Xaml.Verification.ViewModels;

namespace Dispatcher.Xaml.Verification
{
    /// <summary>
    /// The client picks the verification method among those the server offers.
    /// </summary>
    public partial class ChooseMethod : Page
    {
        public ChooseMethod()
        {
            InitializeComponent();
            var viewModel = new ChooseMethodViewModel();
            InitializeOnLoad = viewModel;
            DataContext = viewModel;
            viewModel.PropertyChanged += (s, e) => NeedInvokeCloseEvent = viewModel.NeedInvokeCloseEvent;
        }
    }
}
