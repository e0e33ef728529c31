using Dispatcher.Controls;
using Dispatcher.Xaml.PersonalArea.ViewModels;

namespace Dispatcher.Xaml.PersonalArea
{
    /// <summary>
    /// One payment template: its payments, their sums and the total; pay or delete it.
    /// </summary>
    public partial class PaymentTemplatePage : Page
    {
        public PaymentTemplatePage()
        {
            InitializeComponent();
            var viewModel = new PaymentTemplatePageViewModel();
            InitializeOnLoad = viewModel;
            DataContext = viewModel;
        }
    }
}
