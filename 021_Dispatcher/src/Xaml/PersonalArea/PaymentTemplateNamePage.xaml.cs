using Dispatcher.Controls;
using Dispatcher.Xaml.PersonalArea.ViewModels;

namespace Dispatcher.Xaml.PersonalArea
{
    /// <summary>
    /// The name of a new payment template.
    /// </summary>
    public partial class PaymentTemplateNamePage : Page
    {
        public PaymentTemplateNamePage()
        {
            InitializeComponent();
            var viewModel = new PaymentTemplateNamePageViewModel();
            DataContext = viewModel;
        }
    }
}
