using Dispatcher.Controls;
using Dispatcher.Xaml.PersonalArea.ViewModels;

namespace Dispatcher.Xaml.PersonalArea
{
    /// <summary>
    /// The client's single payment templates: open, pay, change the sum or delete one.
    /// </summary>
    public partial class PaymentTemplatesPage : Page
    {
        public PaymentTemplatesPage()
        {
            InitializeComponent();
            var viewModel = new PaymentTemplatesPageViewModel();
            InitializeOnLoad = viewModel;
            DataContext = viewModel;
        }
    }
}
