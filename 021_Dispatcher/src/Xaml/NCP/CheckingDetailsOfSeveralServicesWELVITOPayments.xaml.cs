/*
 * Code-behind for the page checking WELVITO payments for several services: it creates its own view
 * model, binds it as DataContext and registers that instance through UninitializeOnUnload.
 */
namespace Dispatcher.Xaml.NCP
{
    using System.Windows;
    using System.Windows.Controls;
    using Dispatcher.Xaml.NCP.ViewModels;

    /// <summary>
    /// Interaction logic for CheckingDetailsOfSeveralServicesWELVITOPayments.xaml
    /// </summary>
    public partial class CheckingDetailsOfSeveralServicesWELVITOPayments
    {
        public CheckingDetailsOfSeveralServicesWELVITOPayments()
        {
            InitializeComponent();
            var vm = new CheckingDetailsOfSeveralServicesWELVITOPaymentsViewModel();
            this.DataContext = vm;
            this.UninitializeOnUnload = vm;
        }
    }
}
