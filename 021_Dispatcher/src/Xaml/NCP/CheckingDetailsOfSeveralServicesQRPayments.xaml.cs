/*
 * Code-behind for the page checking QR payments for several services. It uses
 * CheckingDetailsOfSeveralPOSPaymentsViewModel as its DataContext and registers that instance
 * through UninitializeOnUnload, so it shares the POS page's view model type.
 */
namespace Dispatcher.Xaml.NCP
{
    using System.Windows;
    using System.Windows.Controls;
    using Dispatcher.Controls.Base;
    using Dispatcher.Xaml.MoneyTransfers;
    using Dispatcher.Xaml.NCP.ViewModels;
    using Dispatcher.Commands;

    /// <summary>
    /// Interaction logic for CheckingDetailsOfSeveralServicesQRPayments.xaml
    /// </summary>
    public partial class CheckingDetailsOfSeveralServicesQRPayments
    {
        public CheckingDetailsOfSeveralServicesQRPayments()
        {
            InitializeComponent();
            var vm = new CheckingDetailsOfSeveralPOSPaymentsViewModel();
            this.DataContext = vm;
            this.UninitializeOnUnload = vm;
        }
    }
}
