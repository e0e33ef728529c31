/*
 * Runs the bank search popup. Typing in the search box calls SearchPageViewModel.Search on the
 * popup's own view model, which rebuilds the paged bank list. While a search runs, the on-screen
 * keyboard is detached from the box and reattached afterwards. A flag drops nested TextChanged
 * events.
 */
using System.Windows.Input;
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Helpers;
using Dispatcher.Xaml.NCP.QrNbu.ViewModels;
using Dispatcher.Controls.Primitive;
using System.Windows.Controls;
using Dispatcher.Controls.Buttons;
using Interfaces.UI.Interfaces;
using Utilities;
using System.Windows.Threading;

namespace Dispatcher.Xaml.NCP.QrNbu
{
    public partial class SearchPopup
    {
        private bool _searchInProgress;

        public ICommand SelectBankCommand { get; set; }

        public PagingItems<BankItem> Banks { get; set; }

        public SearchPopup()
        {
            InitializeComponent();

            var viewModel = new SearchPageViewModel();
            DataContext = viewModel;
        }

        private void TbxSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // A TextChanged raised while a search is still running is dropped, so searches never
            // nest.
            if (_searchInProgress)
                return;
            _searchInProgress = true;
            try
            {
                ChangeKeyboardState(false);

                // This return still passes through finally, so the keyboard is reattached and the
                // flag is cleared.
                if(!(DataContext is SearchPageViewModel viewModel))
                    return;

                viewModel.Search(TbxSearch.Text);
            }
            finally
            {
                ChangeKeyboardState(true);
                _searchInProgress = false;
            }
        }

        private void ChangeKeyboardState(bool enable)
        {
            // Detaching sets AttachedControl to null, and enabling points it back at the search
            // box, through Run.OnUiThread at Normal priority.
            Run.OnUiThread(this, () => { KB.AttachedControl = enable ? TbxSearch : null; }, DispatcherPriority.Normal);
        }
    }
}
