/*
 * Code-behind for the multi-service page. It binds to a new MultiplyServicesViewModel, also kept
 * as InitializeOnLoad. After validation, any non-None status returns to the default page, while
 * None continues to summary or payment. Dialog accept opens the receive page only once all money
 * is received.
 */
using Dispatcher.Controls;
using Dispatcher.Context;
using Dispatcher.Helpers;
using Dispatcher.Xaml.MultiplyServices.ViewModels;
using Garvifen.BusinessObjects.Validation;

namespace Dispatcher.Xaml.MultiplyServices
{
    /// <summary>
    /// Interaction logic for MultiplyServices.xaml
    /// </summary>
    public partial class MultiplyServicesPage : Page
    {

        public MultiplyServicesPage()
        {
            InitializeComponent();
            InitializeOnLoad = new MultiplyServicesViewModel();
            DataContext = InitializeOnLoad;
        }

        public override void ValidationChanged(ValidationResult result)
        {
            // Only ValidationStatus.None lets the flow continue; every other status sends the user
            // back to the default page.
            if (result.Status != ValidationStatus.None)
            {
                UIDispatcher.LoadDefaultPage();
            }
            else
            {
                UIDispatcher.LoadSummaryOrReceivePaymentPage();
            }
        }

        protected override void DialogAccept(object sender)
        {
            // When not all money has been received, accepting the dialog does nothing.
            if (ClientServiceManager.AllMoneyReceived)
            {
                UIDispatcher.LoadPaymentReceivePage();
            }
        }
    }
}
