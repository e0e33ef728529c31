/*
 * Code-behind for the PaymentInfoResult page: on load it builds a PaymentInfoResultViewModel from
 * the page parameter and calls Initialize on it. Only then does it make the model the DataContext,
 * so bindings see the initialized model.
 */
using Dispatcher.Controls;
using Dispatcher.Xaml.InfoPages.ParameterModels;
using Dispatcher.Xaml.InfoPages.ViewModels;

namespace Dispatcher.Xaml.InfoPages
{
    /// <summary>
    /// Interaction logic for PaymentInfoResult.xaml
    /// </summary>
    public partial class PaymentInfoResult : ParameterizedPage<PaymentInfoResultModel>
    {
        public PaymentInfoResult()
        {
            InitializeComponent();
        }

        protected override void OnPageLoaded()
        {
            var viewModel = new PaymentInfoResultViewModel(PageParameter);
            viewModel.Initialize();
            DataContext = viewModel;

            base.OnPageLoaded();
        }
    }
}
