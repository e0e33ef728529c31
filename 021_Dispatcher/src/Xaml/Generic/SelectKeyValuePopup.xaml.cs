/*
 * Shows a popup listing LiveValue items. A selection, made by command parameter or by the
 * highlighted item, is passed to the ValueSelected callback, and that callback decides whether the
 * dialog closes. The back command closes the dialog without a selection. The search command opens
 * a SearchLiveValuePopup with the same texts, items and callback. Every command and text is
 * assigned before InitializeComponent, so the markup's bindings find them already set. A timer
 * timeout loads the default page.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Dispatcher.Commands;
using Dispatcher.Controls.Base;
using Dispatcher.Controls.Commands;
using Dispatcher.Helpers;
using Dispatcher.Xaml.Generic.Data;
using log4net;
using Garvifen.BusinessObjects.GenericPageProperties;

namespace Dispatcher.Xaml.Generic
{
    /// <summary>
    /// Interaction logic for SelectKeyValuePopup.xaml
    /// </summary>
    public partial class SelectKeyValuePopup : Controls.Page
    {
        private List<LiveValue> _itemsList;
        private LiveValue _selectedItem;
        private static readonly ILog Logger = LogManager.GetLogger("SelectKeyValuePopup");
        private RelayCommand _nextButtonCommand;
        private string _displayValue;
        private string _detailedDesc;
        private ICommand _selectCommand;
        private ICommand _backCommand;
        private ICommand _searchCommand;
        private string _headerDescription;
        /// <summary>
        /// Returning true closes the dialog and false keeps it open. A null callback counts as
        /// true.
        /// </summary>
        public Func<KeyValueEventArgs, bool> ValueSelected;
        

        public ICommand SelectCommand
        {
            get { return _selectCommand; }
            set
            {
                // The reference check skips the notification when the same command is assigned
                // again. The other command and list setters follow the same pattern.
                if (_selectCommand == value) return;
                _selectCommand = value;
                NotifyPropertyChanged("SelectCommand");
            }
        }

        public ICommand BackCommand
        {
            get { return _backCommand; }
            set
            {
                if (_backCommand == value) return;
                _backCommand = value;
                NotifyPropertyChanged("BackCommand");
            }
        }

        public ICommand SearchCommand
        {
            get { return _searchCommand; }
            set
            {
                if (_searchCommand == value) return;
                _searchCommand = value;
                NotifyPropertyChanged("SearchCommand");
            }
        }

        public SelectKeyValuePopup(string displayValue, string headerDescription, List<LiveValue> items, Func<KeyValueEventArgs, bool> valueSelected, string detailedDesc = null)
        {
            DisplayValue = displayValue;
            HeaderDescription = headerDescription;
            DetailedDesc = detailedDesc;
            // The field is set directly, so no ItemsList notification is raised here.
            _itemsList = items;
            ValueSelected = valueSelected;
            // Only the next button is disabled while nothing is selected. SelectCommand has no
            // such check and relies on its parameter or on SelectedItem.
            NextButtonCommand = new RelayCommand(Execute, o => SelectedItem != null);
            SelectCommand = new RelayCommand(Execute);
            BackCommand = new RelayCommand(ExecuteBack);
            SearchCommand = new RelayCommand(ExecuteSearch);
            Logger.Info($"Відображення вікна вибору: {DisplayValue}, {HeaderDescription}, {DetailedDesc} ");
            
            InitializeComponent();
        }

        public string DisplayValue
        {
            get { return _displayValue; }
            set
            {
                // Notifies on every assignment, even with an unchanged value.
                _displayValue = value;
                NotifyPropertyChanged("DisplayValue");
            }
        }

        public string DetailedDesc
        {
            get { return _detailedDesc; }
            set
            {
                _detailedDesc = value;
                NotifyPropertyChanged("DetailedDesc");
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

        public RelayCommand NextButtonCommand
        {
            get { return _nextButtonCommand; }
            set
            {
                if (_nextButtonCommand == value) return;
                _nextButtonCommand = value;
                NotifyPropertyChanged("NextButtonCommand");
            }
        }
        public LiveValue SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                // The comparison is by reference unless LiveValue overrides equality operators.
                if (_selectedItem == value) return;
                _selectedItem = value;
                NotifyPropertyChanged("SelectedItem");
            }
        }
        public List<LiveValue> ItemsList
        {
            get { return _itemsList; }
            set
            {
                if (_itemsList == value) return;
                _itemsList = value;
                NotifyPropertyChanged("ItemsList");
            }
        }
        void Execute(object obj)
        {
            // A LiveValue parameter wins over the highlighted item. If the parameter is not a
            // LiveValue and nothing is selected, args is null: the log shows empty Key and Val,
            // and the callback receives event args built from null.
            var args = (obj as LiveValue) ?? SelectedItem;
            Logger.Info($"Клієнт обрав LiveValue: Key={args?.Key}, Val={args?.Val}.");
            // For example, a callback that rejects the value by returning false leaves the popup
            // open so another item can be chosen.
            if (ValueSelected?.Invoke(new KeyValueEventArgs(args)) ?? true)
                UIDispatcher.CloseDialogWindow();
        }

        void ExecuteBack(object obj)
        {
            UIDispatcher.CloseDialogWindow();
        }

        void ExecuteSearch(object obj)
        {
            // The list popup itself is not closed here. The same ValueSelected callback is handed
            // on, so the search popup's choice goes through the same decision.
            UIDispatcher.ShowMessageBox(new SearchLiveValuePopup(DisplayValue, HeaderDescription, _itemsList, ValueSelected, DetailedDesc), 60, true, false, true);
        }

        public override void TimerTimeout()
        {
            // The base handling runs before the default page is loaded.
            base.TimerTimeout();
            WindowCommands.LoadDefaultPage.Execute(null);
        }
    }
}
