/*
 * Lets the user pick one GenericServiceItem from a paged list. A class-level MouseUp handler on
 * every ListBox turns a click on a service into a selection. It first walks up the visual tree to
 * the displayer that hosts that list. If there is none, it uses the static Selector delegate that
 * the newest displayer installs. Whenever the source collection or the page size changes,
 * LoadGenericServiceItems rebuilds PagingService and recalculates the ShowPagingButtons and
 * HasItems flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Dispatcher.Controls.Primitive;
using Garvifen.BusinessObjects.GenericPageProperties;

namespace Dispatcher.Controls
{
    /// <summary>
    /// Paged picker over GenericServicesItems. A click on a service in a ListBox sets
    /// GenericServiceItem on the displayer that contains that ListBox, or else on the one
    /// Selector currently points to.
    /// </summary>
    public class GenericServiceItemDisplayer : Base.BaseControl
    {
        /// <summary>
        /// Signature of the static Selector callback; SelectGenericServiceItemInternal is the only
        /// method assigned to it here.
        /// </summary>
        private delegate void SelectService(GenericServiceItem service);
        /// <summary>
        /// Default page size, used as the metadata default of ItemsOnPage.
        /// </summary>
        private const int _itemsOnPage = 5;
        /// <summary>
        /// Static, so it points at the most recently constructed displayer. Unloading that instance
        /// sets it to null; lists inside a displayer still select through their own displayer.
        /// </summary>
        private static SelectService Selector;
        
        public static readonly DependencyProperty GenericServiceItemProperty =
            DependencyProperty.Register("GenericServiceItem",
            typeof(GenericServiceItem),
            typeof(GenericServiceItemDisplayer), new PropertyMetadata(null, PropertyChangedCallback));

        /// <summary>
        /// Registered under the name GenericServicesItems to match the CLR wrapper below;
        /// OnPropertyUpdated rebuilds the pages when this property changes.
        /// </summary>
        public static readonly DependencyProperty ServicesItemsProperty =
            DependencyProperty.Register("GenericServicesItems",
            typeof(IEnumerable<GenericServiceItem>),
            typeof(GenericServiceItemDisplayer), new PropertyMetadata(null, PropertyChangedCallback));

        public static readonly DependencyProperty NextCommandProperty =
            DependencyProperty.Register("NextCommand", typeof(ICommand),
            typeof(GenericServiceItemDisplayer), new PropertyMetadata(null, PropertyChangedCallback));

        public static readonly DependencyProperty PreviousCommandProperty =
            DependencyProperty.Register("PreviousCommand", typeof(ICommand),
            typeof(GenericServiceItemDisplayer), new PropertyMetadata(null, PropertyChangedCallback));

        public static readonly DependencyProperty ShowPagingButtonsProperty =
            DependencyProperty.Register("ShowPagingButtons", typeof(bool),
            typeof(GenericServiceItemDisplayer), new PropertyMetadata(false, PropertyChangedCallback));

        public static readonly DependencyProperty ItemsOnPageProperty =
            DependencyProperty.Register("ItemsOnPage", typeof(int),
            typeof(GenericServiceItemDisplayer), new PropertyMetadata(_itemsOnPage, PropertyChangedCallback));

        /// <summary>
        /// Written only by LoadGenericServiceItems; it becomes false when the source is empty or
        /// when a name prefix matches nothing.
        /// </summary>
        public static readonly DependencyProperty HasItemsProperty =
            DependencyProperty.Register("HasItems", typeof(bool),
            typeof(GenericServiceItemDisplayer), new PropertyMetadata(false, PropertyChangedCallback));

        private PagingItems<GenericServiceItem> _pagingService;
        public PagingItems<GenericServiceItem> PagingService
        {
            get { return _pagingService; }
            private set
            {
                // Skips the change notification when the same instance is assigned;
                // LoadGenericServiceItems always creates a new PagingItems, so each reload
                // notifies.
                if (_pagingService == value) return;
                _pagingService = value;
                base.NotifyPropertyChanged(nameof(PagingService));
            }
        }

        static GenericServiceItemDisplayer()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(GenericServiceItemDisplayer),
                new FrameworkPropertyMetadata(typeof(GenericServiceItemDisplayer)));
            // Runs once per type, and applies to every ListBox, not only lists inside this
            // control, so any list whose selected item is a GenericServiceItem is handled here.
            EventManager.RegisterClassHandler(typeof(ListBox), ListBox.MouseUpEvent, new RoutedEventHandler(OnListBoxClicked));
        }

        protected static void OnListBoxClicked(object sender, RoutedEventArgs e)
        {
            var list = sender as ListBox;
            // Clicks on lists holding other item types, or with nothing selected, fall through
            // without doing anything.
            var item = list?.SelectedItem as GenericServiceItem;
            if (item != null)
            {
                // A displayer that contains the list takes precedence over the static Selector, so
                // several displayers on screen each update their own GenericServiceItem.
                var owner = FindDisplayer(list);
                if (owner != null)
                    owner.SelectGenericServiceItemInternal(item);
                else
                    Selector?.Invoke(item);
                // Clearing the selection leaves no item highlighted, and a later click on the same
                // service selects it afresh.
                list.SelectedItem = null;
            }
        }

        private static GenericServiceItemDisplayer FindDisplayer(DependencyObject element)
        {
            // Starts at the element itself and climbs visual parents; returns null when the root
            // is reached without meeting a displayer.
            while (element != null && !(element is GenericServiceItemDisplayer))
                element = VisualTreeHelper.GetParent(element);
            return element as GenericServiceItemDisplayer;
        }

        public GenericServiceItemDisplayer()
        {
            // Each new instance replaces the static Selector, so lists outside any displayer
            // report to the most recently created one.
            Selector = SelectGenericServiceItemInternal;
            Unloaded += GenericServiceItemDisplayer_Unloaded;
            Loaded += GenericServiceItemDisplayerLoaded;
        }

        private void GenericServiceItemDisplayerLoaded(object sender, RoutedEventArgs e)
        {
            // Pages are built on the first load; later loads keep the existing PagingService
            // unless it is still null.
            if (PagingService == null)
                LoadGenericServiceItems();
        }

        private void SelectGenericServiceItemInternal(GenericServiceItem service)
        {
            GenericServiceItem = service;
        }

        private void GenericServiceItemDisplayer_Unloaded(object sender, RoutedEventArgs e)
        {
            // Clears Selector only if it still targets this instance, so a newer displayer's
            // registration survives this one unloading.
            if (Selector?.Target == this)
                Selector = null;
            // Once this handler is removed, a control that is loaded again does not run
            // GenericServiceItemDisplayerLoaded.
            Loaded -= GenericServiceItemDisplayerLoaded;
        }

        private void UpdateServices(object sender, EventArgs e)
        {
            LoadGenericServiceItems();
        }

        public void LoadGenericServiceItems(string nameStartWith = null)
        {
            // With a null or empty source the pages are emptied and the flags cleared.
            if (GenericServicesItems?.Any() ?? false)
            {
                // The prefix filter uses string.StartsWith with the current culture, which is
                // case-sensitive; for example, the prefix "Ga" keeps "Gas" but not "gas".
                var services = string.IsNullOrEmpty(nameStartWith)
                    ? GenericServicesItems
                    : GenericServicesItems.Where(x => x.Name.StartsWith(nameStartWith));
                
                PagingService = new PagingItems<GenericServiceItem>(services, ItemsOnPage);
                // Example: 12 matching services with ItemsOnPage 5 show the paging buttons, and 5
                // or fewer hide them.
                ShowPagingButtons = services.Count() > ItemsOnPage;
                // A non-empty source whose prefix matches nothing still gets an empty
                // PagingService with HasItems false.
                HasItems = services.Any();
            }
            else
            {
                // An empty PagingService, rather than null, means the Loaded handler will not try
                // to build the pages again.
                PagingService = new PagingItems<GenericServiceItem>(Enumerable.Empty<GenericServiceItem>(), ItemsOnPage);
                ShowPagingButtons = false;
                HasItems = false;
            }
        }

        public GenericServiceItem GenericServiceItem
        {
            get { return (GenericServiceItem)GetValue(GenericServiceItemProperty); }
            set { SetValue(GenericServiceItemProperty, value); }
        }

        public IEnumerable<GenericServiceItem> GenericServicesItems
        {
            get { return (IEnumerable<GenericServiceItem>)GetValue(ServicesItemsProperty); }
            set { SetValue(ServicesItemsProperty, value); }
        }

        public ICommand NextCommand
        {
            get { return (ICommand)GetValue(NextCommandProperty); }
            set { SetValue(NextCommandProperty, value); }
        }

        public ICommand PreviousCommand
        {
            get { return (ICommand)GetValue(PreviousCommandProperty); }
            set { SetValue(PreviousCommandProperty, value); }
        }

        public bool ShowPagingButtons
        {
            get { return (bool)GetValue(ShowPagingButtonsProperty); }
            set { SetValue(ShowPagingButtonsProperty, value); }
        }

        public bool HasItems
        {
            get { return (bool)GetValue(HasItemsProperty); }
            set { SetValue(HasItemsProperty, value); }
        }

        public int ItemsOnPage
        {
            get { return (int)GetValue(ItemsOnPageProperty); }
            set { SetValue(ItemsOnPageProperty, value); }
        }

        public override void OnPropertyUpdated(DependencyPropertyChangedEventArgs args)
        {
            base.OnPropertyUpdated(args);
            // Reloads use no name prefix, so changing the source or the page size drops any filter
            // from an earlier LoadGenericServiceItems call; setting GenericServiceItem does not
            // reload.
            if (args.Property == ItemsOnPageProperty || args.Property == ServicesItemsProperty)
                LoadGenericServiceItems();
        }
    }
}
