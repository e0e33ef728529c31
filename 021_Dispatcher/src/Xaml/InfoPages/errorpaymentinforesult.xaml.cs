/*
 * Code-behind for the ErrorPaymentInfoResult page: once loaded, it wraps the
 * PaymentInfoResultModel passed as page parameter in an ErrorPaymentInfoResultVM and sets that as
 * DataContext before running the base load logic.
 */
using Dispatcher.Controls;
using Dispatcher.Xaml.InfoPages.ParameterModels;
using Dispatcher.Xaml.InfoPages.ViewModels;

namespace Dispatcher.Xaml.InfoPages
{
    /// <summary>
    /// Interaction logic for ErrorPaymentInfoResult.xaml
    /// </summary>
    public partial class ErrorPaymentInfoResult : ParameterizedPage<PaymentInfoResultModel>
    {
        public ErrorPaymentInfoResult()
        {
            InitializeComponent();
        }

        protected override void OnPageLoaded()
        {
            var viewModel = new ErrorPaymentInfoResultVM(PageParameter);
            DataContext = viewModel;

            base.OnPageLoaded();
        }
    }
}
