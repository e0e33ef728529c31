/*
 * Lists the manager's client services in pages of ItemsOnPage entries and opens the requisites of
 * an entry when it is clicked. LoadServices builds numbered ServiceItem wrappers and wraps them in
 * a PagingItems instance exposed as PagingService. It makes one wrapper per client service, or,
 * for a single communal service marked for conversion, one per utility to pay. The list is built
 * on the first Loaded, then rebuilt on the manager's VariablesChanged and when ItemsOnPage
 * changes. Clicks reach a static ListBox class handler, which forwards the selected item through
 * the static Selector to the owning instance. That instance then picks the popup or the regular
 * requisites box.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Dispatcher.Context;
using Dispatcher.Controls.Base;
using Dispatcher.Controls.Commands;
using Dispatcher.Converters;
using Dispatcher.Helpers;
using Dispatcher.Controls.Primitive;
using Interfaces.ClientService;
using Garvifen.BusinessObjects.Payments;
using Utilities;

namespace Dispatcher.Controls
{
    /// <summary>
    /// Контрол выводит детализацию, которая учавствует в платеже
    /// </summary>
    public class DetailsDisplayer : BaseControl
    {
        /// <summary>
        /// Raises a change notification only when a different instance is assigned. Each rebuild in
        /// LoadServices creates a new PagingItems, so each rebuild notifies bindings.
        /// </summary>
        public PagingItems<ServiceItem> PagingService
        {
            get { return _pagingService; }
            private set
            {
                if (_pagingService == value) return;
                _pagingService = value;
                NotifyPropertyChanged(nameof(PagingService));
            }
        }

        private readonly IClientServiceManager _clientServiceManager = DependencyManager.Resolve<IClientServiceManager>();
        /// <summary>
        /// Default for the ItemsOnPage dependency property. The page size actually used is
        /// ItemsOnPage.
        /// </summary>
        private const int _itemsOnPage = 3;
        /// <summary>
        /// Static because the ListBox class handler is static. The most recently constructed
        /// instance owns it, and unloading that instance clears it until another one is
        /// constructed. A click in the meantime does nothing.
        /// </summary>
        private static SelectService Selector;
        private PagingItems<ServiceItem> _pagingService;

        public static readonly DependencyProperty ServiceItemProperty;
        public static readonly DependencyProperty NextCommandProperty;
        public static readonly DependencyProperty PreviousCommandProperty;
        public static readonly DependencyProperty ShowPagingButtonsProperty;
        public static readonly DependencyProperty UsePopupForPopupProperty;
        public static readonly DependencyProperty ItemsOnPageProperty;        

        static DetailsDisplayer()
        {
            ServiceItemProperty = DependencyProperty.Register(
                "ServiceItem",
                typeof(ServiceItem),
                typeof(DetailsDisplayer),
                new PropertyMetadata(null, PropertyChangedCallback));

            NextCommandProperty = DependencyProperty.Register(
                "NextCommand",
                typeof(ICommand),
                typeof(DetailsDisplayer),
                new PropertyMetadata(null, PropertyChangedCallback));

            PreviousCommandProperty = DependencyProperty.Register(
                "PreviousCommand",
                typeof(ICommand),
                typeof(DetailsDisplayer),
                new PropertyMetadata(null, PropertyChangedCallback));

            ShowPagingButtonsProperty = DependencyProperty.Register(
                "ShowPagingButtons",
                typeof(bool),
                typeof(DetailsDisplayer),
                new PropertyMetadata(false, PropertyChangedCallback));

            UsePopupForPopupProperty = DependencyProperty.Register(
                "UsePopupForPopup",
                typeof(bool),
                typeof(DetailsDisplayer),
                new PropertyMetadata(false, PropertyChangedCallback));

            ItemsOnPageProperty = DependencyProperty.Register(
                nameof(ItemsOnPage),
                typeof(Int32),
                typeof(DetailsDisplayer),
                new PropertyMetadata(_itemsOnPage, PropertyChangedCallback));

            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(DetailsDisplayer),
                new FrameworkPropertyMetadata(typeof(DetailsDisplayer)));

            EventManager.RegisterClassHandler(
                typeof(ListBox),
                UIElement.MouseUpEvent,
                new RoutedEventHandler(OnListBoxClicked));
        }

        public DetailsDisplayer()
        {
            Selector = SelectServiceInternal;
            Unloaded += DetailsDisplayer_Unloaded;
            // The list is not built in the constructor but on Loaded, and only if nothing has
            // built it before then.
            Loaded += DetailsDisplayerLoaded;

            _clientServiceManager.VariablesChanged += UpdateServices;
        }

        private void DetailsDisplayerLoaded(object sender, RoutedEventArgs e)
        {
            // Skips the build when VariablesChanged or an ItemsOnPage change has already produced
            // a list before the first load.
            if (PagingService == default(PagingItems<ServiceItem>))
                LoadServices();
        }

        protected static void OnListBoxClicked(object sender, RoutedEventArgs e)
        {
            var click = sender as ListBox;
            var val = click?.SelectedItem as ServiceItem;
            if (val != null)
            {
                Selector?.Invoke(val);
                if (click != null) click.SelectedItem = null;
            }
        }

        private void SelectServiceInternal(ServiceItem service)
        {
            // UsePopupForPopup chooses between the popup variant and the regular requisites box
            // for the wrapped service.
            if (UsePopupForPopup)
            {
                UIDispatcher.ShowRequisitesBoxForPopup(service.Service);
            }
            else
            {
                UIDispatcher.ShowRequisitesBox(service.Service);
            }
        }

        private void DetailsDisplayer_Unloaded(object sender, RoutedEventArgs e)
        {
            // Clears Selector only if this instance owns it, so unloading an older displayer does
            // not detach a newer one.
            if (Selector?.Target == this)
                Selector = null;
            // Both subscriptions are dropped here, and only the constructor adds them. If this
            // instance is loaded again, it neither builds on Loaded nor follows VariablesChanged.
            Loaded -= DetailsDisplayerLoaded;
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
                var serviceItems = new List<ServiceItem> ();
                // Ids are 1-based in both branches. The conversion branch needs exactly one client
                // service, a non-empty utility list and the conversion flag. Any ?. chain that
                // reaches null compares unequal to true, so the plain branch is taken.
                var index = 1;
                //если имеет одну услужку и это услужка есть коммуналкой
                if (_clientServiceManager.ClientServices.Count == 1
                    && _clientServiceManager.CurrentItem?.CommunalInfoContext?.CommunalUtilities?.Any() == true
                    && _clientServiceManager.CurrentItem?.CommunalInfoContext?.ConvertToClientServices == true)
                {
                    //конвертирование коммунальных услуг в отдельные услужки
                    foreach (var utility in _clientServiceManager.CurrentItem.CommunalInfoContext.CommunalUtilities
                        .Where(x => x.UtilityToPay))
                    {
                        // Each utility flagged UtilityToPay becomes its own client service,
                        // created for the terminal payment source and tied to the current item's
                        // ServiceId. For example, four utilities with three flagged give items 1
                        // to 3.
                        var service = ClientServiceConverter.ConvertCommunalToClientService(
                            utility, true, PaymentSource.Terminal, _clientServiceManager.CurrentItem.ServiceId);
                        serviceItems.Add(new ServiceItem
                        {
                            Id = index,
                            Service = service
                        });

                        index++;
                    }
                }
                else
                {
                    foreach (var service in _clientServiceManager.ClientServices)
                    {
                        serviceItems.Add(new ServiceItem
                        {
                            Id = index,
                            Service = service
                        });

                        index++;
                    }
                }

                // The paging list receives the page size and uses GetItemToScroll to choose which
                // item to scroll to.
                PagingService = new PagingItems<ServiceItem>(serviceItems, ItemsOnPage)
                {
                    GetItemToScroll = GetItemToScroll,
                    DontRefreshUnchangedPage = true
                };
                // The buttons show only when the items exceed one page. With the default of 3,
                // four items show them and three items do not.
                ShowPagingButtons = serviceItems.Count > ItemsOnPage;
            });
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

        public bool UsePopupForPopup
        {
            get { return (bool) GetValue(UsePopupForPopupProperty); }
            set { SetValue(UsePopupForPopupProperty, value); }
        }

        public int ItemsOnPage
        {
            get { return (int) GetValue(ItemsOnPageProperty); }
            set { SetValue(ItemsOnPageProperty, value); }
        }

        public override void OnPropertyUpdated(DependencyPropertyChangedEventArgs args)
        {
            base.OnPropertyUpdated(args);
            // A new page size needs a new PagingItems, so the whole list is rebuilt.
            if (args.Property == ItemsOnPageProperty) LoadServices();
        }

        private ServiceItem GetItemToScroll(IEnumerable<ServiceItem> Items)
        {
            // Returns the last paid item, or null when no item is paid or the list is null. For
            // example, with items 1 and 2 paid and item 3 unpaid, item 2 is chosen.
            if (Items == null) return null;

            return Items.LastOrDefault(x => x.Service.IsPaid);
        }

        /// <summary>
        /// Signature of the static Selector, which holds SelectServiceInternal of the owning
        /// instance.
        /// </summary>
        private delegate void SelectService(ServiceItem service);
    }

    /// <summary>
    /// Wraps a client service with a display id and re-raises selected changes of that service as a
    /// change of Service.
    /// </summary>
    public class ServiceItem : INotifyPropertyChanged, IDisposable
    {
        private IClientService _service;
        public int Id { get; set; }
        public IClientService Service
        {
            get { return _service; }
            set
            {
                // Detaches from the previous service before attaching to the new one, so the old
                // service no longer raises notifications here.
                if (_service != null)
                    _service.PropertyChanged -= ClientServiceChanged;
                _service = value;
                if (_service != null)
                    _service.PropertyChanged += ClientServiceChanged;
            }
        }

        private readonly string[] NotifyProps = new string[]
        {
            nameof(IClientService.IsPaid),
            nameof(IClientService.IsPartialPaid)
        };

        private void ClientServiceChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsPaid and IsPartialPaid changes are forwarded. They are reported as a change
            // of Service, so bindings that go through Service read it again.
            if(NotifyProps.Contains(e.PropertyName))
                NotifyPropertyChanged(nameof(Service));
        }

        /// <summary>
        /// Detaches from the current service but keeps the reference to it.
        /// </summary>
        public void Dispose()
        {
            if (_service != null)
                _service.PropertyChanged -= ClientServiceChanged;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [ClientServices.Annotations.NotifyPropertyChangedInvocator]
        protected internal virtual void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
