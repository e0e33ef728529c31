/*
 * Shows the manager's client services three at a time, with commands to move between pages.
 * LoadServices copies the services into numbered ServiceItem wrappers, resets to the first page
 * and publishes that page through ServiceItems. It runs at construction and again on each
 * VariablesChanged from the manager, until the control unloads. Next and Previous move
 * _currentPage within bounds and republish the matching slice of the cached list. A class-wide
 * ListBox click handler opens the requisites box for a clicked ServiceItem.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Dispatcher.Controls.Base;
using Dispatcher.Controls.Commands;
using Dispatcher.Helpers;
using Interfaces.ClientService;
using Utilities;
using Garvifen.BusinessObjects.CommunalProperties;
using Garvifen.BusinessObjects.Payments;

namespace Dispatcher.Controls
{
    /// <summary>
    /// Контрол выводит детализацию, которая учавствует в платеже
    /// </summary>
    public class CommunalDetailsDiplayer : BaseControl
    {
        private readonly IClientServiceManager _clientServiceManager = DependencyManager.Resolve<IClientServiceManager>();
        private const int ItemsOnPage = 3;

        private List<ServiceItem> _serviceItems = new List<ServiceItem>();

        /// <summary>
        /// Index of the last page, not a count. For example, 7 items give Ceiling(7 / 3) - 1 = 2,
        /// so the pages are 0, 1 and 2. An empty list gives -1, which keeps CanNext false.
        /// </summary>
        private int _countPage => (int) Math.Ceiling((double) _serviceItems.Count / ItemsOnPage) - 1;

        private int _currentPage;

        public static readonly DependencyProperty ServiceItemsProperty;
        public static readonly DependencyProperty ServiceItemProperty;
        public static readonly DependencyProperty NextCommandProperty;
        public static readonly DependencyProperty PreviousCommandProperty;
        public static readonly DependencyProperty ShowPagingButtonsProperty;

        static CommunalDetailsDiplayer()
        {
            ServiceItemsProperty = DependencyProperty.Register(
                "ServiceItems",
                typeof(IEnumerable<ServiceItem>),
                typeof(CommunalDetailsDiplayer),
                new PropertyMetadata(null, PropertyChangedCallback));

            ServiceItemProperty = DependencyProperty.Register(
                "ServiceItem",
                typeof(ServiceItem),
                typeof(CommunalDetailsDiplayer),
                new PropertyMetadata(null, PropertyChangedCallback));

            NextCommandProperty = DependencyProperty.Register(
                "NextCommand",
                typeof(ICommand),
                typeof(CommunalDetailsDiplayer),
                new PropertyMetadata(null, PropertyChangedCallback));

            PreviousCommandProperty = DependencyProperty.Register(
                "PreviousCommand",
                typeof(ICommand),
                typeof(CommunalDetailsDiplayer),
                new PropertyMetadata(null, PropertyChangedCallback));

            ShowPagingButtonsProperty = DependencyProperty.Register(
                "ShowPagingButtons",
                typeof(bool),
                typeof(CommunalDetailsDiplayer),
                new PropertyMetadata(false, PropertyChangedCallback));

            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(CommunalDetailsDiplayer),
                new FrameworkPropertyMetadata(typeof(CommunalDetailsDiplayer)));

            // RegisterClassHandler attaches this handler to every ListBox in the application, not
            // only to the ones in this control. It is registered once, when the static constructor
            // runs.
            EventManager.RegisterClassHandler(typeof(ListBox), UIElement.MouseUpEvent, new RoutedEventHandler(OnListBoxClicked));
        }

        public CommunalDetailsDiplayer()
        {
            // The second lambda of each command is its can-execute check, so the buttons follow
            // CanNext and CanPrevious.
            NextCommand = new RelayCommand(o => Next(), x => CanNext);
            PreviousCommand = new RelayCommand(o => Previous(), x => CanPrevious);

            Unloaded += CommunalDetailsDiplayer_Unloaded;
            // The Unloaded handler removes this subscription, and the constructor is the only
            // place that adds it.
            _clientServiceManager.VariablesChanged += UpdateServices;

            LoadServices();
        }

        private static void OnListBoxClicked(object sender, RoutedEventArgs e)
        {
            var click = sender as ListBox;
            var val = click?.SelectedItem as ServiceItem;
            if (val != null)
            {
                UIDispatcher.ShowRequisitesBox(val.Service);
                // Clearing the selection lets a later click on the same item select it again.
                click.SelectedItem = null;
            }
        }

        private void CommunalDetailsDiplayer_Unloaded(object sender, RoutedEventArgs e)
        {
            _clientServiceManager.VariablesChanged -= UpdateServices;
        }

        private void UpdateServices(object sender, EventArgs e)
        {
            LoadServices();
        }

        public void LoadServices()
        {
            Run.OnUiThread(this, () =>
            {
                // The list is rebuilt only when the services differ from the cached list. On a
                // first load with no services, ServiceItems stays null.
                if (_clientServiceManager.ClientServices.SequenceEqual(_serviceItems.Select(s => s.Service))) return;

                // A new list replaces the old one instead of being changed in place, so a slice
                // already assigned to ServiceItems keeps enumerating the list it was built from.
                _serviceItems = new List<ServiceItem>();
                // Ids are 1-based positions in the manager's order.
                var index = 1;
                foreach (var service in _clientServiceManager.ClientServices)
                {
                    _serviceItems.Add(new ServiceItem
                    {
                        Id = index,
                        Service = service
                    });

                    index++;
                }

                // Paging buttons appear only with four or more services, because three fit on one
                // page.
                ShowPagingButtons = _serviceItems.Count > ItemsOnPage;
                _currentPage = 0;
                ServiceItems = _serviceItems.Take(ItemsOnPage);
            });
        }

        private void Previous()
        {
            // Clamped at the first page. Page n shows items 3n+1 to 3n+3.
            _currentPage = _currentPage - 1 < 0 ? 0 : _currentPage - 1;
            ServiceItems = _serviceItems.Skip(_currentPage*ItemsOnPage).Take(ItemsOnPage);
        }

        private void Next()
        {
            // Clamped at the last page. For example, with 7 items, Next from page 2 stays on page
            // 2, which shows only item 7.
            _currentPage = _currentPage + 1 > _countPage ? _countPage : _currentPage + 1;
            ServiceItems = _serviceItems.Skip(_currentPage*ItemsOnPage).Take(ItemsOnPage);
        }

        public IEnumerable<ServiceItem> ServiceItems
        {
            get { return (IEnumerable<ServiceItem>) GetValue(ServiceItemsProperty); }
            set { SetValue(ServiceItemsProperty, value); }
        }

        public ServiceItem ServiceItem
        {
            get { return (ServiceItem) GetValue(ServiceItemProperty); }
            set { SetValue(ServiceItemProperty, value); }
        }

        public ICommand NextCommand
        {
            get { return (ICommand) GetValue(NextCommandProperty); }
            set { SetValue(NextCommandProperty, value); }
        }

        public ICommand PreviousCommand
        {
            get { return (ICommand) GetValue(PreviousCommandProperty); }
            set { SetValue(PreviousCommandProperty, value); }
        }

        public bool ShowPagingButtons
        {
            get { return (bool) GetValue(ShowPagingButtonsProperty); }
            set { SetValue(ShowPagingButtonsProperty, value); }
        }

        /// <summary>
        /// Can-execute check for NextCommand. It is false on the last page and when the list is
        /// empty.
        /// </summary>
        public bool CanNext => _currentPage < _countPage;

        /// <summary>
        /// Can-execute check for PreviousCommand. It is false on the first page.
        /// </summary>
        public bool CanPrevious => _currentPage > 0;
    }

    public class CommunalItem
    {
        public int Id { get; set; }
        public IClientService Service { get; set; }
    }
}
