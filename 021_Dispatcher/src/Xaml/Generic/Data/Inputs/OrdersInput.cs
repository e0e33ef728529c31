/*
 * Wraps a binding list of orders and derives totals from it. Every list change re-announces all
 * totals, so the view stays current as orders are selected or edited.
 */
using System.ComponentModel;
using System.Linq;
using Dispatcher.Xaml.MiddlewarePages.Models;

namespace Dispatcher.Xaml.Generic.Data.Inputs
{
    public class OrdersInput : BaseInput
    {
        private BindingList<OrderProductsViewModel> _value;

        public BindingList<OrderProductsViewModel> Value
        {
            get { return _value; }
            set
            {
                _value = value;
                if (_value != null)
                {
                    // Removing before adding keeps a single handler when the same list is assigned
                    // again.
                    Value.ListChanged -= SourceListOnListChanged;
                    Value.ListChanged += SourceListOnListChanged;
                }
                OnPropertyChanged("Value");
            }
        }

        /// <summary>
        /// Needs at least one selected order with a positive cost.
        /// </summary>
        public override bool IsInputComplete => HasValue && Value.Any(v => v.IsSelected && v.Cost > 0);
        public override bool HasValue => Value?.Any() == true;

        /// <summary>
        /// TotalSum and TotalPaidSum cover every order, not just selected ones; for example, 300
        /// total minus 120 paid gives 180.
        /// </summary>
        public decimal? TotalSumToPay => TotalSum - TotalPaidSum;
        public decimal? TotalSum => Value?.Sum(x => x.Cost);
        public decimal? TotalPaidSum => Value?.Sum(x => x.PaidAmount);
        /// <summary>
        /// A product with no quantity counts as 1.
        /// </summary>
        public decimal? TotalProductsCount => Value?.Sum(x => x.Products.Sum(p => p.Quantity ?? 1));
        public bool HideTotalOrdersCount { get; set; }
        public decimal? TotalOrdersCount => Value?.Count(o => o.IsSelected);
        public override bool IsAutoProcced
        {
            // With no list this is true; otherwise every order must allow auto-proceed.
            get => Value?.All(p => p.AutoProceed) ?? true;
            set => base.IsAutoProcced = value;
        }

        private void SourceListOnListChanged(object sender, ListChangedEventArgs e)
        {
            OnPropertyChanged("TotalOrdersCount");
            OnPropertyChanged("TotalProductsCount");
            OnPropertyChanged("TotalPaidSum");
            OnPropertyChanged("TotalSum");
            OnPropertyChanged("TotalSumToPay");
            OnPropertyChanged("HideTotalOrdersCount");
        }
    }
}
