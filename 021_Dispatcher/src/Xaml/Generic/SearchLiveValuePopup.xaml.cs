/*
 * Shows a searchable list of LiveValue items, six per page. Typing in TbxSearch rebuilds the
 * paging over the items whose Val contains the text, ignoring case. An empty box restores the full
 * list. Picking an item hands it to the caller's ValueSelected callback, whose result decides
 * whether the dialog closes. Back swaps this popup for a SelectKeyValuePopup built from the same
 * data and callback. A timeout returns to the default page.
 */
using Dispatcher.Controls;
using Dispatcher.Controls.Base;
using Dispatcher.Controls.Commands;
using Dispatcher.Controls.Primitive;
using Dispatcher.Xaml.Generic.Data;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using log4net;
using Garvifen.BusinessObjects.GenericPageProperties;
using Interfaces.UI.Interfaces;
using System.Linq;

namespace Dispatcher.Xaml.Generic
{
    /// <summary>
    /// Interaction logic for SearchLiveValuePopup.xaml
    /// </summary>
    public partial class SearchLiveValuePopup : Page
    {
        /// <summary>
        /// Page size passed to every PagingItems instance this popup creates.
        /// </summary>
        public const int ItemsOnPage = 6;

        /// <summary>
        /// Guards Search against re-entry: a TextChanged raised while a search runs is ignored.
        /// </summary>
        private bool searchInProgress;
        private static readonly ILog Logger = LogManager.GetLogger(nameof(SearchLiveValuePopup));

        private string _displayValue;
        private string _detailedDesc;
        private string _headerDescription;

        private PagingItems<LiveValue> _pagingItems;
        private ICommand _selectCommand;
        private ICommand _backCommand;

        /// <summary>
        /// Returns whether the dialog should close after a selection; see SelectCommamdExecute.
        /// </summary>
        public Func<KeyValueEventArgs, bool> ValueSelected { get; private set; }
        /// <summary>
        /// The unfiltered list. Each search filters this list, not the previous result, so
        /// narrowing and widening the text both work.
        /// </summary>
        protected List<LiveValue> LiveValues { get; set; }

        public SearchLiveValuePopup(string displayValue, string headerDescription, List<LiveValue> items, Func<KeyValueEventArgs, bool> valueSelected, string detailedDesc = null)
        {
            DisplayValue = displayValue;
            HeaderDescription = headerDescription;
            DetailedDesc = detailedDesc;

            LiveValues = items;
            PagingItems = new PagingItems<LiveValue>(LiveValues, ItemsOnPage);

            ValueSelected = valueSelected;
            SelectCommand = new RelayCommand(SelectCommamdExecute);
            BackCommand = new RelayCommand(BackCommamdExecute);

            Logger.Info($"Відображення вікна пошуку LiveValue: {DisplayValue}, {HeaderDescription}, {DetailedDesc}.");
            InitializeComponent();
        }

        public PagingItems<LiveValue> PagingItems
        {
            get { return _pagingItems; }
            protected set
            {
                // Reference check, so assigning the same instance raises no change notification.
                if (_pagingItems == value) return;
                _pagingItems = value;
                NotifyPropertyChanged(nameof(PagingItems));
            }
        }

        public string DisplayValue
        {
            get { return _displayValue; }
            set
            {
                _displayValue = value;
                NotifyPropertyChanged(nameof(DisplayValue));
            }
        }

        public string DetailedDesc
        {
            get { return _detailedDesc; }
            set
            {
                _detailedDesc = value;
                NotifyPropertyChanged(nameof(DetailedDesc));
            }
        }

        public string HeaderDescription
        {
            get { return _headerDescription; }
            set
            {
                _headerDescription = value;
                NotifyPropertyChanged(nameof(HeaderDescription));
            }
        }

        public ICommand SelectCommand
        {
            get { return _selectCommand; }
            set
            {
                if (_selectCommand == value) return;
                _selectCommand = value;
                NotifyPropertyChanged(nameof(SelectCommand));
            }
        }

        public ICommand BackCommand
        {
            get { return _backCommand; }
            set
            {
                if (_backCommand == value) return;
                _backCommand = value;
                NotifyPropertyChanged(nameof(BackCommand));
            }
        }

        /// <summary>
        /// Parameters that are not a LiveValue are ignored. The dialog closes when the callback is
        /// null (no value) or returns true. Only an explicit false keeps it open, for example when
        /// the caller wants to reject the choice.
        /// </summary>
        public void SelectCommamdExecute(object parameter)
        {
            var item = parameter as LiveValue;
            if (item != null)
            {
                Logger.Info($"Клієнт обрав LiveValue: {nameof(item.Key)}={item.Key}, {nameof(item.Val)}={item.Val}.");

                var closePopup = ValueSelected?.Invoke(new KeyValueEventArgs(item));
                if (!closePopup.HasValue || closePopup.Value)
                {
                    Helpers.UIDispatcher.CloseDialogWindow();
                }
            }
        }

        public void BackCommamdExecute(object parameter)
        {
            // Reopens the same values, texts and callback in the non-search SelectKeyValuePopup.
            Helpers.UIDispatcher.ShowMessageBox(new SelectKeyValuePopup(DisplayValue, HeaderDescription, LiveValues, ValueSelected, DetailedDesc));
        }

        private void TbxSearchTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs textChangedEventArgs)
        {
            if (searchInProgress)
            {
                return;
            }

            Search();
        }

        private void Search()
        {
            // KB.AttachedControl is cleared while the list is rebuilt. The finally block resets
            // the flag and reattaches TbxSearch, even if filtering throws.
            searchInProgress = true;
            ChangeKeyboardState(false);

            try
            {
                var searchKey = TbxSearch.Text;

                if (string.IsNullOrEmpty(searchKey))
                {
                    PagingItems = new PagingItems<LiveValue>(LiveValues, ItemsOnPage);
                    return;
                }

                // Substring match on Val, ignoring case. For example, "kyi" matches "Kyiv". If
                // LiveValues is null, filteredItems is null as well.
                var filteredItems = LiveValues?.Where(x => x.Val.IndexOf(searchKey, StringComparison.InvariantCultureIgnoreCase) >= 0);
                PagingItems = new PagingItems<LiveValue>(filteredItems, ItemsOnPage);
            }
            finally
            {
                searchInProgress = false;
                ChangeKeyboardState(true);
            }
        }

        private void ChangeKeyboardState(bool enable)
        {
            // The assignment is run through Run.OnUiThread. It sets TbxSearch when enabling and
            // null when disabling.
            Utilities.Run.OnUiThread(this, () => KB.AttachedControl = enable ? TbxSearch : (IBaseInput)null);
        }

        public override void TimerTimeout()
        {
            // After the base timeout handling, the app returns to the default page.
            base.TimerTimeout();
            Commands.WindowCommands.LoadDefaultPage.Execute(null);
        }
    }
}
