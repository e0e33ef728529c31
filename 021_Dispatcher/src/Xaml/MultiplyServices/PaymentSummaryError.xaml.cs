using System.Windows;
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Helpers;
using Dispatcher.Xaml.MultiplyServices.ParameterModels;
using Dispatcher.Xaml.MultiplyServices.ViewModels;
using Network.ServiceClients.Model;
using Utilities;

namespace Dispatcher.Xaml.MultiplyServices
{
    /// <summary>
    /// The final page of a payment that was not completed or got no receipts (UIDispatcher.FinalErrorPaymentPage),
    /// run by PaymentSummaryErrorViewModel: its parameter is the view model's payments.
    /// </summary>
    public partial class PaymentSummaryError : ParameterizedPage<PrintPaymentsModel>
    {
        private readonly PaymentSummaryErrorViewModel _viewModel;

        public PaymentSummaryError()
        {
            InitializeComponent();
            // One view model per page instance. It is the page's load and unload handler and its
            // DataContext, so the bindings and the lifecycle share the same object.
            _viewModel = new PaymentSummaryErrorViewModel(ModuleContext.PaymentsReceiver, ModuleContext.ConnectionManager.PersonalAreaService,
                DependencyManager.Resolve<PersonalAreaSession>());
            InitializeOnLoad = _viewModel;
            UninitializeOnUnload = _viewModel;
            DataContext = _viewModel;
        }

        /// <summary>
        /// Every new parameter also replaces the view model's payments. The page and the view model
        /// therefore never hold different sets.
        /// </summary>
        public override PrintPaymentsModel PageParameter
        {
            get { return base.PageParameter; }
            set
            {
                base.PageParameter = value;
                _viewModel.PrintPaymentsModel = value;
            }
        }

        private void MainMenuClick(object sender, RoutedEventArgs e)
        {
            // Leaves for the default page rather than going back into the failed payment.
            UIDispatcher.LoadDefaultPage();
        }
    }
}
