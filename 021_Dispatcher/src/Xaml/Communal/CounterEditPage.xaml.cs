/*
 * Edits the meter readings of one communal utility and totals what is owed. Each Counter is copied
 * into a CounterView and paged through PagingItems. A click on a CounterInput makes it the one
 * active input and attaches it to NumPad. Whenever the list or a card's pay sum changes, UpdateSum
 * recomputes the amount, commission and total. Save copies the edited counters and the net amount
 * back into CommunalUtility and returns to the utility list, while Back returns without writing
 * anything. The handlers registered in the constructors are removed once on Unloaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Dispatcher.Commands;
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Controls.Commands;
using Dispatcher.Controls.Primitive;
using Dispatcher.Helpers;
using Interfaces.ClientService;
using Interfaces.UI.Interfaces;
using Garvifen.BusinessObjects.CommunalProperties;

namespace Dispatcher.Xaml.Communal
{
    public partial class CounterEditPage
    {
        #region CommunalUtility

        private CommunalUtility _communalUtility;

        public CommunalUtility CommunalUtility
        {
            get => _communalUtility;
            set
            {
                // Skipping an unchanged value avoids firing both notifications again.
                if (_communalUtility == value) return;

                _communalUtility = value;
                NotifyPropertyChanged(nameof(CommunalUtility));
                // HeaderText is computed from CommunalUtility, so bindings to it must be told it
                // changed too.
                NotifyPropertyChanged(nameof(HeaderText));
            }
        }

        #endregion

        #region BackCommand, SaveCommand

        public ICommand BackCommand { get; set; }

        public ICommand SaveCommand { get; set; }
        
        public ICommand ChangeAmount { get; set; }

        #endregion

        #region ShowCommissions
        /// <summary>
        /// True only when the constructor built a client service, which requires the utility to
        /// have ServiceInfo; the property is never re-notified.
        /// </summary>
        public bool ShowCommissions => _clientService != null;
        #endregion

        #region Counters: View, Data

        /// <summary>
        /// Backs PaySum, which UpdateSum fills from CommunalUtility.Debt rather than from the
        /// counters.
        /// </summary>
        private decimal _payAmount;
        private decimal _commissionByPaySum;
        private decimal _paySumWithCommission;
        private IClientService _clientService;

        #region PagingСounters

        private PagingItems<CounterView> _pagingСounters;
        public PagingItems<CounterView> PagingСounters
        {
            get => _pagingСounters;
            private set
            {
                if (_pagingСounters == value) return;

                _pagingСounters = value;
                NotifyPropertyChanged(nameof(PagingСounters));
            }
        }

        #endregion

        public decimal PaySum
        {
            get => _payAmount;
            set
            {
                _payAmount = value;
                NotifyPropertyChanged(nameof(PaySum));
            }
        }

        public decimal CommissionByPaySum
        {
            get => _commissionByPaySum;
            set
            {
                _commissionByPaySum = value;
                NotifyPropertyChanged(nameof(CommissionByPaySum));
            }
        }

        public decimal PaySumWithCommission
        {
            get => _paySumWithCommission;
            set
            {
                _paySumWithCommission = value;
                NotifyPropertyChanged(nameof(PaySumWithCommission));
            }
        }

        /// <summary>
        /// Falls back to a fixed translation key when the utility has no header text of its own.
        /// </summary>
        public string HeaderText =>
            string.IsNullOrEmpty(CommunalUtility.HeaderText)
                ? ModuleContext.LanguageContext.Translate("Лічильники", "Лічильники")
                : ModuleContext.LanguageContext.Translate(CommunalUtility.HeaderText, CommunalUtility.HeaderText);

        /// <summary>
        /// Wraps the result of each counter's Copy(), so the page edits those objects; Save later
        /// hands them back to CommunalUtility through GetCounter.
        /// </summary>
        public static List<CounterView> GetCounterViews(IEnumerable<Counter> counters)
        {
            return counters
                .Select(counter => new CounterView() { Counter = counter.Copy() })
                .ToList();
        }

        /// <summary>
        /// Unwraps the views in their existing order.
        /// </summary>
        public static List<Counter> GetCounter(IEnumerable<CounterView> counters)
        {
            return counters
                .Select(counter => counter.Counter)
                .ToList();
        }

        #endregion
        
        /// <summary>
        /// The delegates are kept in fields so that exactly these instances can be passed to
        /// RemoveHandler on Unloaded.
        /// </summary>
        private readonly RoutedEventHandler _inputButtonClickedHandler;
        private readonly RoutedEventHandler _counterPaySumChangedHandler;

        private CounterInput _currentInput;

        public CounterEditPage()
        {
            InitializeComponent();
            
            _inputButtonClickedHandler = new RoutedEventHandler(InputButtonClicked);
            _counterPaySumChangedHandler = new RoutedEventHandler(CounterPaySumChanged);

            // MouseUp bubbles up from any child, so one handler on the page sees clicks on every
            // card and input.
            AddHandler(MouseUpEvent, _inputButtonClickedHandler);
            AddHandler(CounterCard.CounterPaySumChangedEvent, _counterPaySumChangedHandler);

            CounterItems.LayoutUpdated += CounterItems_LayoutUpdated;
            
            Unloaded += CounterEditPage_Unloaded;

            BackCommand = new RelayCommand(Back);
            SaveCommand = new RelayCommand(Save);

        
            // With no utility set, the pager starts over an empty sequence.
            PagingСounters = new PagingItems<CounterView>(GetCounterViews(CommunalUtility?.Counters ?? Enumerable.Empty<Counter>()), 2)
            {
                AfterNextAction = PageChanged,
                AfterPreviousAction = PageChanged
            };
            
                PagingСounters.Items.CollectionChanged += Counters_CollectionChanged;
        }

        public CounterEditPage(CommunalUtility communalUtility)
        {
            // The utility, client service and commands are assigned before InitializeComponent, so
            // they are already in place when the XAML is built.
            CommunalUtility = communalUtility;
            _clientService = communalUtility.ServiceInfo == null
                ? null
                : ClientServiceManager.CreateVariable(communalUtility.ServiceInfo);
            
            BackCommand = new RelayCommand(Back);
            SaveCommand = new RelayCommand(Save);
            ChangeAmount = new RelayCommand(ChangeAmountCommand);
            InitializeComponent();
            
            _inputButtonClickedHandler = new RoutedEventHandler(InputButtonClicked);
            _counterPaySumChangedHandler = new RoutedEventHandler(CounterPaySumChanged);

            AddHandler(MouseUpEvent, _inputButtonClickedHandler);
            AddHandler(CounterCard.CounterPaySumChangedEvent, _counterPaySumChangedHandler);

            CounterItems.LayoutUpdated += CounterItems_LayoutUpdated;
            
            Unloaded += CounterEditPage_Unloaded;

        
            // After Next or Previous, PageChanged makes the first input on the new page active
            // again.
            PagingСounters = new PagingItems<CounterView>(GetCounterViews(CommunalUtility.Counters), 2)
            {
                AfterNextAction = PageChanged,
                AfterPreviousAction = PageChanged
            };
            
                PagingСounters.Items.CollectionChanged += Counters_CollectionChanged;

            // Computes the totals once for the initial counters, because no change event has fired
            // yet.
            UpdateSum();
        }

        /// <summary>
        /// Detaches NumPad from an input that has left the page and sets the flag that lets the
        /// next LayoutUpdated select the new page's first input.
        /// </summary>
        private void PageChanged()
        {
            NumPad.AttachedControl = null;
            _onNeedSetFirstActive = true;
        }

        private void InputButtonClicked(object sender, RoutedEventArgs routedEventArgs)
        {
            // Only clicks whose original source is a Border are handled; the Border's templated
            // parent tells which control was clicked.
            if (!(routedEventArgs.OriginalSource is Border border)) return;

            if (border.TemplatedParent is CounterInput counterInput)
            {
                // Keeps a single active input by deactivating the previous one first.
                if (_currentInput != null)
                    _currentInput.IsActive = false;

                _currentInput = counterInput;
                counterInput.IsActive = true;
                NumPad.AttachedControl = _currentInput;
                // Integer inputs hide the decimal dot on the keypad.
                NumPad.DotVisibility = _currentInput.IsIntegerInput ? Visibility.Collapsed : Visibility.Visible;
            }
            else
            {
                // A click on a card's own border selects that card's first input.
                if(border.TemplatedParent is CounterCard counterCard)
                   SelectFirstCouterInCard(counterCard);
            }
        }

        private void Counters_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            UpdateSum();
        }

        private void CounterEditPage_Unloaded(object sender, RoutedEventArgs e)
        {
            // Removes everything the constructor attached, then detaches this handler itself so
            // the teardown runs once.
            RemoveHandler(MouseUpEvent, _inputButtonClickedHandler);
            RemoveHandler(CounterCard.CounterPaySumChangedEvent, _counterPaySumChangedHandler);

            PagingСounters.Items.CollectionChanged -= Counters_CollectionChanged;
            CounterItems.LayoutUpdated -= CounterItems_LayoutUpdated;


            PagingСounters?.Dispose();

            Unloaded -= CounterEditPage_Unloaded;
        }

        private void CounterPaySumChanged(object sender, RoutedEventArgs routedEventArgs)
        {
            UpdateSum();
        }

        private bool _onNeedSetFirstActive = true;

        /// <summary>
        /// LayoutUpdated fires repeatedly, and item containers may not exist yet; the flag stays
        /// set until SelectFirstConter finds a card, then clears so later layouts don't override
        /// the user's choice.
        /// </summary>
        private void CounterItems_LayoutUpdated(object sender, EventArgs e)
        {
            if (_onNeedSetFirstActive) _onNeedSetFirstActive = !SelectFirstConter();
        }

        private void Back(object o)
        {
            // Navigates without saving, so edits made on the copied counters are dropped.
            UIDispatcher.LoadPage("Communal/CommunalItemsList", false, false, true, null, null, true);
        }

        private void Save(object o)
        {
            CommunalUtility.Counters = GetCounter(PagingСounters.AllItems);
            // Subtracting the commission stores the net amount: counters summing to 100 with a
            // commission of 2 give a PaySumWithCommission of 102, and PayAmount becomes 100.
            CommunalUtility.PayAmount = PaySumWithCommission - CommissionByPaySum;
            UIDispatcher.LoadPage("Communal/CommunalItemsList", false, false, true, null, null, true);
        }

        private void ChangeAmountCommand(object o)
        {
            ComunalCommands.GoToAmountEnterPage.Execute(CommunalUtility);
        }

        private void UpdateSum()
        {
            // Only counters with a tariff count toward the amount.
            var counters = PagingСounters.AllItems.Where(x => x.Counter.Tariff.HasValue);
            
            // When no counter has a tariff, the utility's own PayAmount is used if it is positive,
            // else 0. Sum skips null pay sums, so two tariffed counters with pay sums of 40 and
            // null give 40.
            var amount = counters != null && counters.Any()
                ? counters.Sum(x => x.Counter.PaySum) ?? 0
                : CommunalUtility.PayAmount > 0
                    ? CommunalUtility.PayAmount.Value
                    : 0; 

            // Without a client service the commission is 0 and the total equals the amount.
            CommissionByPaySum = _clientService?.CommissionByCashSum(amount) ?? 0.0m;
            PaySumWithCommission = amount + CommissionByPaySum;
            PaySum = CommunalUtility.Debt;
        }

        /// <summary>
        /// Returns false while the first item or its container is not available yet, so
        /// CounterItems_LayoutUpdated keeps retrying.
        /// </summary>
        private bool SelectFirstConter()
        {
            var firstCard = FindElementInItemsControlItemAtIndex(CounterItems, 0, "CounterCard") as CounterCard;

            return SelectFirstCouterInCard(firstCard);
        }

        private bool SelectFirstCouterInCard(CounterCard counterCard)
        {
            if (counterCard != null)
            {
                if (_currentInput != null)
                    _currentInput.IsActive = false;

                // Looks up the input named IndicatorInput inside the given card.
                _currentInput = GetVisualTreeChild(counterCard, "IndicatorInput") as CounterInput;

                _currentInput.IsActive = true;

                NumPad.AttachedControl = _currentInput;
                NumPad.DotVisibility = _currentInput.IsIntegerInput ? Visibility.Collapsed : Visibility.Visible;

                return true;
            }

            return false;
        }


        private DependencyObject FindElementInItemsControlItemAtIndex(ItemsControl itemsControl, int itemOfIndexToFind, string nameOfControlToFind)
        {
            // Returns null for an index past the end, or when the container for the item has not
            // been generated yet.
            if (itemOfIndexToFind >= itemsControl.Items.Count)
                return null;

            var item = itemsControl.Items[itemOfIndexToFind];

            if(item != null)
            {
                var obj = itemsControl.ItemContainerGenerator.ContainerFromItem(item);
                if (obj != null)
                    return GetVisualTreeChild(obj, nameOfControlToFind);
            }

            return null;
        }

        /// <summary>
        /// Searches depth-first in visual-tree order and returns the first match. At a CounterCard
        /// or CounterInput it first tries FindName in that element's name scope, then compares the
        /// element's own Name, and then recurses into the child.
        /// </summary>
        private DependencyObject GetVisualTreeChild(DependencyObject obj, string name)
        {

            DependencyObject foundChild = null;

            for (int count = VisualTreeHelper.GetChildrenCount(obj), i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);

                if (child is FrameworkElement fe)
                {
                    if(fe is CounterCard || fe is CounterInput)
                    {
                        foundChild = fe.FindName(name) as DependencyObject;
                        
                        if (foundChild != null)
                            return foundChild;
                    }

                    if (fe.Name == name)
                        return fe;
                    
                }

                foundChild = GetVisualTreeChild(child, name);

                if (foundChild != null)
                    return foundChild;
            }

            return foundChild;
        }
    }
}
