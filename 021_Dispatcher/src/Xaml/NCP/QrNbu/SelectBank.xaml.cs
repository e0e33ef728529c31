/*
 * Shows the bank list page by binding it to a new SelectBankViewModel, whose constructor loads and
 * pages the banks while the page is built.
 */
using Dispatcher.Controls;
using Dispatcher.Controls.Buttons;
using Dispatcher.Helpers;
using Dispatcher.Xaml.NCP.QrNbu.ViewModels;

namespace Dispatcher.Xaml.NCP.QrNbu
{
    /// <summary>
    /// Логика взаимодействия для SelectBank.xaml
    /// </summary>
    public partial class SelectBank
    {
        public SelectBank()
        {
            InitializeComponent();

            var viewModel = new SelectBankViewModel();
            DataContext = viewModel;
        }
    }
}
