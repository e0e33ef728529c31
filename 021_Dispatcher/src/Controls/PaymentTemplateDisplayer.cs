/*
 * Shows payment templates three at a time. Setting PaymentTemplates wraps each dictionary in a
 * PaymentTemplateItem and shows the first page. It also selects that page's first item and turns
 * on the paging buttons when there are more than three templates. NextCommand and PreviousCommand
 * move _currentPage and replace PaymentTemplateItems with the matching slice. CanNext and
 * CanPrevious are their enabling conditions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Dispatcher.Controls.Commands;
using Interfaces.ClientService;
using Utilities;
using Garvifen.BusinessObjects;

namespace Dispatcher.Controls
{
    public class PaymentTemplateDisplayer : Base.BaseControl
    {
        /// <summary>
        /// Fixed page size; unlike the page size in GenericServiceItemDisplayer, it is not exposed
        /// as a property.
        /// </summary>
        private const int ItemsOnPage = 3;
        private readonly IClientServiceManager _clientServiceManager = DependencyManager.Resolve<IClientServiceManager>();
        /// <summary>
        /// Full wrapped list; PaymentTemplateItems only ever holds one page of it.
        /// </summary>
        private List<PaymentTemplateItem> _PaymentTemplateItems = new List<PaymentTemplateItem>();
        public static readonly DependencyProperty PaymentTemplatesProperty =
            DependencyProperty.Register("PaymentTemplates",
            typeof(IEnumerable<Dictionary<string, string>>),
            typeof(PaymentTemplateDisplayer), new PropertyMetadata(null, PropertyChangedCallback));

        public static readonly DependencyProperty PaymentTemplateItemsProperty =
            DependencyProperty.Register("PaymentTemplateItems",
            typeof(IEnumerable<PaymentTemplateItem>),
            typeof(PaymentTemplateDisplayer), new PropertyMetadata(null, PropertyChangedCallback));

        public static readonly DependencyProperty PaymentTemplateItemProperty =
            DependencyProperty.Register("PaymentTemplateItem",
            typeof(PaymentTemplateItem),
            typeof(PaymentTemplateDisplayer), new PropertyMetadata(null, PropertyChangedCallback));

        public static readonly DependencyProperty NextCommandProperty =
            DependencyProperty.Register("NextCommand", typeof(ICommand),
            typeof(PaymentTemplateDisplayer), new PropertyMetadata(null, PropertyChangedCallback));

        public static readonly DependencyProperty PreviousCommandProperty =
            DependencyProperty.Register("PreviousCommand", typeof(ICommand),
            typeof(PaymentTemplateDisplayer), new PropertyMetadata(null, PropertyChangedCallback));

        public static readonly DependencyProperty ShowPagingButtonsProperty =
            DependencyProperty.Register("ShowPagingButtons", typeof(bool),
            typeof(PaymentTemplateDisplayer), new PropertyMetadata(false, PropertyChangedCallback));

        public static readonly DependencyProperty IsIbanProperty =
            DependencyProperty.Register("IsIbanProperty", typeof(bool),
            typeof(PaymentTemplateDisplayer), new PropertyMetadata(false, PropertyChangedCallback));

        int _currentPage = 0;
        /// <summary>
        /// Page count rounded up: 7 templates give ceil(7 / 3) = 3 pages, and 0 templates give 0.
        /// </summary>
        int _countPage => (int)Math.Ceiling((double)this._PaymentTemplateItems.Count / ItemsOnPage);

        static PaymentTemplateDisplayer()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PaymentTemplateDisplayer),
                new FrameworkPropertyMetadata(typeof(PaymentTemplateDisplayer)));
            EventManager.RegisterClassHandler(typeof(ListBox), ListBox.MouseUpEvent, new RoutedEventHandler(OnListBoxClicked));
        }

        private static void OnListBoxClicked(object sender, RoutedEventArgs e)
        {
        }
        public PaymentTemplateDisplayer()

        {
            // The commands are created per instance; their predicates are the CanNext and
            // CanPrevious properties at the end of the class.
            NextCommand = new RelayCommand(o => Next(), x => CanNext);
            PreviousCommand = new RelayCommand(o => Previous(), x => CanPrevious);
        }

        private void Previous()
        {
            _currentPage -= 1;
            // Clamps at the first page, so an extra Previous leaves page 0 showing.
            _currentPage = _currentPage < 0 ? 0 : _currentPage;
            PaymentTemplateItems = _PaymentTemplateItems.Skip(_currentPage * ItemsOnPage).Take(ItemsOnPage);
        }

        private void Next()
        {
            _currentPage += 1;
            _currentPage = _currentPage > _countPage ? _countPage : _currentPage;
            // Slice for the new page; for example, with 7 templates page 1 is Skip(3).Take(3),
            // which holds templates four to six, and page 2 holds only the seventh.
            PaymentTemplateItems = _PaymentTemplateItems.Skip(_currentPage * ItemsOnPage).Take(ItemsOnPage);
        }

        public IEnumerable<Dictionary<string, string>> PaymentTemplates
        {
            get { return (IEnumerable<Dictionary<string, string>>)GetValue(PaymentTemplatesProperty); }
            set { SetValue(PaymentTemplatesProperty, value); }
        }

        public IEnumerable<PaymentTemplateItem> PaymentTemplateItems
        {
            get { return (IEnumerable<PaymentTemplateItem>)GetValue(PaymentTemplateItemsProperty); }
            set { SetValue(PaymentTemplateItemsProperty, value); }
        }

        public PaymentTemplateItem PaymentTemplateItem
        {
            get { return (PaymentTemplateItem)GetValue(PaymentTemplateItemProperty); }
            set { SetValue(PaymentTemplateItemProperty, value); }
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

        public bool IsIban
        {
            get { return (bool)GetValue(IsIbanProperty); }
            set { SetValue(IsIbanProperty, value); }
        }


        public override void OnPropertyUpdated(DependencyPropertyChangedEventArgs args)
        {
            // Matched by registered name; changes to any other property go only to the base
            // handler.
            if (args.Property.Name == "PaymentTemplates")
            {
                this._PaymentTemplateItems = new List<PaymentTemplateItem>();
                foreach (var item in PaymentTemplates)
                    this._PaymentTemplateItems.Add(new PaymentTemplateItem() { Data = item });
                // Paging buttons appear only when there are more than three templates.
                ShowPagingButtons = _PaymentTemplateItems.Count > ItemsOnPage;
                // The first three items become the visible page; an empty template list gives an
                // empty page and a null selected item.
                PaymentTemplateItems = _PaymentTemplateItems.Take(ItemsOnPage);
                this.PaymentTemplateItem = PaymentTemplateItems.FirstOrDefault();
            }
            base.OnPropertyUpdated(args);
        }

        /// <summary>
        /// With 3 pages, Next is enabled on pages 0 and 1, and Previous on pages 1 and 2.
        /// </summary>
        public bool CanNext => _currentPage < (_countPage - 1);
        public bool CanPrevious => _currentPage > 0;
    }


    /// <summary>
    /// Wraps one template's key/value data so the displayer can list and select it.
    /// </summary>
    public class PaymentTemplateItem
    {
        public Dictionary<string, string> Data { get; set; }
    }
}
