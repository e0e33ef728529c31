/*
 * Lets the user pick which non-service communal utility is the "rest" item, or ask to add other
 * services. The constructor uses the given utilities, or the current client service's list when
 * none are given. It wraps each utility whose IsService is false in a button, sizes the grid and
 * page size from the button count, then pages the buttons. Choosing a Rest button updates the
 * utility flags and closes the dialog. The Add button sets a global value and loads the
 * multiple-services screen. Unloading drops the references, disposes the paging and detaches the
 * handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Dispatcher.Controls.Buttons;
using Dispatcher.Controls.Commands;
using Dispatcher.Controls.Containers;
using Dispatcher.Controls.Primitive;
using Dispatcher.Helpers;
using JetBrains.Annotations;
using Garvifen.BusinessObjects.CommunalProperties;
using Dispatcher.Context;
using Utilities.ExtensionHelpers;
using CommunalButton = Dispatcher.Controls.Buttons.CommunalButton;

namespace Dispatcher.Xaml.Communal
{
    public partial class ChooseServiceForRestPopup
    {
        private PagingItems<CommunalButton> _pagingUtilities;
        private int _itemsColumns;
        private int _itemsRows;
        private List<CommunalUtility> _communalUtilities;

        public ICommand CommunalButtonCommand { get; set; }

        /// <summary>
        /// Each read builds a new Add button, so every append adds a distinct instance.
        /// </summary>
        public CommunalButton AddOtherService { get { return new CommunalButton { ButtonType = CommunalButtonType.Add }; } }
        public PagingItems<CommunalButton> PagingUtilities
        {
            get { return _pagingUtilities; }
            private set
            {
                if (_pagingUtilities==value)
                    return;
                _pagingUtilities = value;
                NotifyPropertyChanged("PagingUtilities");
            }
        }
        public int ItemsColumns
        {
            get { return _itemsColumns; }
            set
            {
                if (_itemsColumns == value)
                    return;
                _itemsColumns = value;
                NotifyPropertyChanged("ItemsColumns");
            }
        }
        public int ItemsRows
        {
            get { return _itemsRows; }
            set
            {
                if (_itemsRows == value)
                    return;
                _itemsRows = value;
                NotifyPropertyChanged("ItemsRows");
            }
        }

        /// <summary>
        /// SetGridConfiguration overwrites this on every count branch before the paging is built,
        /// so 11 never reaches PagingItems from the constructor.
        /// </summary>
        int _itemsOnPage = 11;

        public ChooseServiceForRestPopup(IEnumerable<CommunalUtility> communals)
        {
            // A null argument falls back to the utilities of the current client service's communal
            // context.
            _communalUtilities = communals != null ? communals.ToList() : ClientServiceManager.CurrentItem.CommunalInfoContext.CommunalUtilities;
            CommunalButtonCommand = new RelayCommand(CommunalButtonCommandExecute);
            // InitializeComponent must come before SetGridConfiguration, which sets the named
            // PagingPart element visible when there are more than 11 buttons.
            InitializeComponent();
            var communalButtonCommands = _communalUtilities.Where(x => !x.IsService).Select(x => new CommunalButton(x)).ToList();
            // Must run before PagingItems is created, because it may append the Add button and it
            // sets the page size used on the next line.
            SetGridConfiguration(communalButtonCommands);
            PagingUtilities = new PagingItems<CommunalButton>(communalButtonCommands, _itemsOnPage);
            Unloaded += ChooseServiceForRestPopupUnloaded;
        }

        private void ChooseServiceForRestPopupUnloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            _communalUtilities = null;
            CommunalButtonCommand = null;
            PagingUtilities.Dispose();
            Unloaded -= ChooseServiceForRestPopupUnloaded;
        }

        private void SetGridConfiguration(List<CommunalButton> communals)
        {
            int cnt = communals?.Count()??0;
            // Up to five utilities give a single column with the Add button appended. For example,
            // 3 utilities become 4 buttons in 1 column and 4 rows, with a page size of 6.
            if (cnt<=5)
            {
                communals.Add(AddOtherService);
                ItemsColumns = 1;
                ItemsRows = communals.Count();
                _itemsOnPage = 6;
                return;  
            }
            // For example, 8 utilities become 9 buttons, 2 columns and Math.Ceiling(9/2.0) = 5
            // rows, with a page size of 12.
            if (cnt <= 11)
            {
                communals.Add(AddOtherService);
                ItemsColumns = 2;
                ItemsRows = (int) Math.Ceiling(communals.Count()/(double) ItemsColumns);
                _itemsOnPage = 12;
                return;
            }
            // More than 11 utilities get no Add button and a fixed 2x5 grid. The page size of 10
            // matches that grid, and the paging controls are made visible.
            if (cnt>11)
            {
                ItemsColumns = 2;
                ItemsRows = 5;
                _itemsOnPage = 10;
                PagingPart.Visibility = System.Windows.Visibility.Visible;
                return;
            }
        }

        private void CommunalButtonCommandExecute(object o)
        {
            var communalButton = o as CommunalButton;
            if (communalButton!=null)
            {
                if (communalButton.ButtonType==CommunalButtonType.Rest)
                {
                    // Service entries are removed and every remaining IsRest flag is cleared
                    // first, so exactly the chosen utility ends up marked as rest and to pay.
                    _communalUtilities.RemoveWhere(x => x.IsService);
                    _communalUtilities.ForEach(x=>x.IsRest=false);
                    communalButton.CommunalUtility.IsRest = true;
                    communalButton.CommunalUtility.UtilityToPay = true;
                    UIDispatcher.CloseDialogWindow();
                }
                else
                {
                    if (communalButton.ButtonType == CommunalButtonType.Add)
                    {
                        // Stores 1 under this key in the global variables before switching to the
                        // multiple-services screen.
                        ModuleContext.ClientServiceManager.GlobalVariables.SetValue("ValidationForCommunalChangeService",
                            1);
                        UIDispatcher.LoadMultipleServicesForRest();
                    }
                }
            }
        }
    }
}
