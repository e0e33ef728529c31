using System.ComponentModel;

namespace Garvifen.BusinessObjects.CommunalProperties
{
    /// <summary>
    /// Meter of a communal utility: its type, its tariff (none for a meter that is only read) and
    /// the sum entered to pay for it. A change of PaySum is announced, so the card showing the
    /// meter can update the total.
    /// </summary>
    public class Counter : INotifyPropertyChanged
    {
        private decimal? _paySum;

        public event PropertyChangedEventHandler PropertyChanged;

        public CounterType CounterType { get; set; }

        public decimal? Tariff { get; set; }

        /// <summary>
        /// A sum has been entered for the meter (the counters page's input writes PaySum).
        /// </summary>
        public bool IsEntered => PaySum.HasValue;

        public decimal? PaySum
        {
            get { return _paySum; }
            set
            {
                _paySum = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PaySum)));
            }
        }

        /// <summary>
        /// A copy to edit: same values, no subscribers.
        /// </summary>
        public Counter Copy()
        {
            var copy = (Counter)MemberwiseClone();
            copy.PropertyChanged = null;
            return copy;
        }
    }
}
