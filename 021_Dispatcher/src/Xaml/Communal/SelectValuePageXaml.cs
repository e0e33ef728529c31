/*
 * Shows a paged list of selectable values. The header, title, icon and entries come from page data
 * passed in or, failing that, from a JSON template on the current item or a history stack in
 * global variables. Each value is wrapped together with the page's icon for display. The page data
 * is kept so that the search popup opens on the same set. After validation, the list is rebuilt
 * from the template for as long as the current item still carries it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AutoMapper;
using Newtonsoft.Json;
using Garvifen.BusinessObjects.CommunalProperties;
using Garvifen.BusinessObjects.CommunalProperties.DTO;
using Dispatcher.Controls;
using Dispatcher.Controls.Commands;
using Dispatcher.Controls.Primitive;
using Dispatcher.Helpers;
using Utilities;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Xaml.Communal
{
    public partial class SelectValuePage : BaseSelectValuePage
    {
        /// <summary>
        /// The handler is registered for every ListBox in the application, not just this page's. It
        /// acts only on lists whose selected item is a SelectValueData.
        /// </summary>
        static SelectValuePage()
        {
            EventManager.RegisterClassHandler(typeof(ListBox), ListBox.MouseUpEvent, new RoutedEventHandler(OnListBoxClicked));
        }

        private SelectValueData _selectedItem;
        public SelectValueData SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                if (_selectedItem == value)
                    return;
                _selectedItem = value;
                NotifyPropertyChanged("SelectedItem");
            }
        }

        private InputIcon _inputIcon;
        public InputIcon InputIcon
        {
            get { return _inputIcon; }
            set
            {
                if (_inputIcon == value)
                {
                    return;
                }

                _inputIcon = value;
                NotifyPropertyChanged("InputIcon");
            }
        }

        private bool _showFooterArrow;
        public bool ShowFooterArrow
        {
            get { return _showFooterArrow; }
            set
            {
                if (_showFooterArrow == value)
                {
                    return;
                }

                _showFooterArrow = value;
                NotifyPropertyChanged("ShowFooterArrow");
            }
        }

        private ICommand _searchCommand;
        public ICommand SearchCommand
        {
            get { return _searchCommand; }
            set
            {
                if (_searchCommand == value)
                {
                    return;
                }

                _searchCommand = value;
                NotifyPropertyChanged("SearchCommand");
            }
        }


        /// <summary>
        /// Clears the selection after a mouse-up, so no entry stays selected and a later click on
        /// the same entry changes the selection again.
        /// </summary>
        private static void OnListBoxClicked(object sender, RoutedEventArgs e)
        {
            var send = sender as ListBox;
            if (send?.SelectedItem is SelectValueData)
            {
                send.SelectedItem = null;
            }
        }
        /// <summary>
        /// Passes null, so the data always comes from LoadPageData. The search popup uses this form
        /// when a template variable is present.
        /// </summary>
        public SelectValuePage()
        {
            InitializeComponent();
            SelectCommand = new RelayCommand(SelectedValue);
            BackCommand = new RelayCommand(BackCommamdExecute);
            SearchCommand = new RelayCommand(SearchCommandExecute);
            InitPage(null);
        }
        public SelectValuePage(SelectValuePageData pageData = null)
        {
            InitializeComponent();
            SelectCommand = new RelayCommand(SelectedValue);
            BackCommand = new RelayCommand(BackCommamdExecute);
            SearchCommand = new RelayCommand(SearchCommandExecute);
            InitPage(pageData);
        }

        private void InitPage(SelectValuePageData pageData = null)
        {
            // Data passed by the caller wins; otherwise the template or history supplies it.
            pageData = pageData ?? LoadPageData();

            // With nothing to show, the page navigates back instead of rendering an empty list.
            if (pageData == null)
            {
                UIDispatcher.GoToPreviousPage();
                return;
            }

            // Shows five entries per page. Null SelectValues gives PagingItems a null source
            // rather than an empty one.
            PagingItems = new PagingItems<SelectValueData>(pageData.SelectValues?.Select(x => new SelectValueData { InputIcon = pageData.InputIcon, Value = x}), 5);
            // The footer arrow appears only when ItemsCount is exactly 1.
            ShowFooterArrow = PagingItems.ItemsCount == 1;
            // The raw header serves as both the translation key and the fallback text.
            Header.Text = LanguageContext.Translate(pageData.Header, pageData.Header);
            Title.Text = LanguageContext.Translate(pageData.Title, pageData.Title);
            InputIcon = pageData.InputIcon;
            // Kept so that SearchCommandExecute can hand the same data to the popup, which later
            // passes it back.
            _selectValuePageData = pageData;
        }

        private SelectValuePageData LoadPageData()
        {
            // The template variable has priority over the history. Its JSON is deserialized into a
            // CommunalSelectValuePageTemplate and then mapped by AutoMapper.
            var template = ClientServiceManager.CurrentItem.Variables.ValueFor<string>("communal_select_value_page_template");
            if (!string.IsNullOrEmpty(template))
            {
               return AutoMapper.Mapper.Map<CommunalSelectValuePageTemplate, SelectValuePageData>(JsonConvert.DeserializeObject<CommunalSelectValuePageTemplate>(template));
            }

            Stack<SelectValuePageData> selectValuePageDataHistory;
            if (ClientServiceManager.GlobalVariables.TryGetVariable("CommunalSelectValuePageTemplateHistory",
                    out selectValuePageDataHistory) && selectValuePageDataHistory != null &&
                selectValuePageDataHistory.Any())
            {
                // Pop removes the entry, so each saved page state can be restored only once.
                return selectValuePageDataHistory.Pop();
            }

            return null;
        }

        public void SearchCommandExecute(object parameter)
        {
            // The popup receives the current page data and filters those same values. The true
            // flag differs from the false that the popup uses when navigating back.
            UIDispatcher.LoadPage(new SelectValueSearchPopup(_selectValuePageData), true);
        }

        protected override void ValidationCompleteInternal()
        {
            // While the template variable exists, the page reloads its data through LoadPageData
            // instead of running the base completion.
            if (ClientServiceManager.CurrentItem.Variables.HasVariable("communal_select_value_page_template"))
            {
                InitPage();
            }
            else
            {
                base.ValidationCompleteInternal();
            }
        }
    }

    /// <summary>
    /// Pairs one value with the icon of the page it belongs to, so list items can show both.
    /// </summary>
    public class SelectValueData
    {
        public InputIcon InputIcon { get; set; }
        public SelectValue Value { get; set; }
    }
}
