/*
 * Code-behind for the page checking several POS payments: it creates
 * CheckingDetailsOfSeveralPOSPaymentsViewModel, binds it as DataContext and registers the same
 * instance through UninitializeOnUnload.
 */
namespace Dispatcher.Xaml.NCP
{
    using System.Windows;
    using System.Windows.Controls;
    using Dispatcher.Xaml.NCP.ViewModels;

    /// <summary>
    /// Interaction logic for CheckingDetailsOfSeveralPOSPayments.xaml
    /// </summary>
    public partial class CheckingDetailsOfSeveralPOSPayments
    {
        public CheckingDetailsOfSeveralPOSPayments()
        {
            InitializeComponent();
            var vm = new CheckingDetailsOfSeveralPOSPaymentsViewModel();
            this.DataContext = vm;
            this.UninitializeOnUnload = vm;
        }
    }
}
