using Dispatcher.Controls;
using Dispatcher.Xaml.PersonalArea.ViewModels;

namespace Dispatcher.Xaml.PersonalArea
{
    /// <summary>
    /// The client's multiple payment templates; a new one starts with its name.
    /// </summary>
    public partial class MultiplePaymentTemplatesPage : Page
    {
        public MultiplePaymentTemplatesPage()
        {
            InitializeComponent();
            var viewModel = new MultiplePaymentTemplatesPageViewModel();
            InitializeOnLoad = viewModel;
            DataContext = viewModel;
        }
    }
}
