/*
 * Lets the user narrow the parent page's values by typing. Each text change rebuilds a
 * six-per-page list of the entries that contain the text, ignoring case. The on-screen keyboard is
 * detached while the list is rebuilt. Going back recreates SelectValuePage from the same page
 * data.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Dispatcher.Controls;
using Dispatcher.Controls.Commands;
using Dispatcher.Controls.Inputs;
using Dispatcher.Controls.Keyboards;
using Dispatcher.Controls.Primitive;
using Dispatcher.Helpers;
using Garvifen.BusinessObjects.CommunalProperties;
using Utilities;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Xaml.Communal
{
    public partial class SelectValueSearchPopup : BaseSelectValuePage
    {
        public SelectValueSearchPopup(SelectValuePageData selectValuePageData)
        {
            InitializeComponent();
            BackCommand = new RelayCommand(BackCommamdExecute);
            SelectCommand = new RelayCommand(SelectedValue);
            InitPage(selectValuePageData);
        }

        public void BackCommamdExecute(object parameter)
        {
            // Hands the stored data back, so the list page does not fall back to the template or
            // history.
            UIDispatcher.LoadPage(new SelectValuePage(_selectValuePageData), false);
        }

        /// <summary>
        /// Set only inside Search, so text changes raised during a rebuild are ignored rather than
        /// starting a nested search.
        /// </summary>
        bool searchInProgress;
        private void TbxSearchTextChanged(object sender, TextChangedEventArgs textChangedEventArgs)
        {
            if (searchInProgress)
            {
                return;
            }

            Search();
        }

        private void Search()
        {
            searchInProgress = true;
            // The keyboard is detached during filtering and reattached in finally, even if
            // filtering throws.
            ChangeKeyboardState(false);

            try
            {
                var searchKey = TbxSearch.Text;

                if (string.IsNullOrEmpty(searchKey))
                {
                    // An empty search box shows every value again.
                    PagingItems = new PagingItems<SelectValueData>(_selectValuePageData.SelectValues?.Select(x => new SelectValueData { InputIcon = _selectValuePageData.InputIcon, Value = x}), 6);
                    return;
                }
                // Substring match ignoring case. For example, "lin" matches both "Berlin" and
                // "LINDEN".
                PagingItems = new PagingItems<SelectValueData>(_selectValuePageData.SelectValues?.Where(x => x.Value.IndexOf(searchKey, StringComparison.InvariantCultureIgnoreCase) >= 0).Select(x => new SelectValueData { InputIcon = _selectValuePageData.InputIcon, Value = x}), 6);
            }
            finally
            {
                searchInProgress = false;
                ChangeKeyboardState(true);
            }
        }

        private void ChangeKeyboardState(bool enable)
        {
            // Runs on the UI thread because it changes the keyboard's attached control.
            this.OnUiThread(() => { KB.AttachedControl = enable ? TbxSearch : null; });
        }

        protected override void ValidationCompleteInternal()
        {
            if (ClientServiceManager.CurrentItem.Variables.HasVariable("communal_select_value_page_template"))
            {
                // A fresh SelectValuePage builds itself from the template variable rather than
                // from this popup's data.
                UIDispatcher.LoadPage(new SelectValuePage(), false);
            }
            else
            {
                base.ValidationCompleteInternal();
            }
        }
    }
}
