/*
 * Holds one meter's reading as previous and current values. Changing either value also announces
 * Delta and IsInputComplete, so bound views refresh both.
 */
namespace Dispatcher.Xaml.Generic.Data.Inputs
{
    public class CounterInput : BaseInput
    {
        public string Number { get; set; }

        private decimal? _currentValue;
        public decimal? CurrentValue
        {
            get { return _currentValue; }
            set
            {
                _currentValue = value;
                OnPropertyChanged("CurrentValue");
                OnPropertyChanged("Delta");
                OnPropertyChanged("IsInputComplete");
            }
        }

        private decimal? _previousValue;
        public decimal? PreviousValue
        {
            get { return _previousValue; }
            set
            {
                _previousValue = value;
                OnPropertyChanged("PreviousValue");
                OnPropertyChanged("Delta");
                OnPropertyChanged("IsInputComplete");
            }
        }

        /// <summary>
        /// Null when either reading is missing; for example, a current value of 1250.5 and a
        /// previous value of 1200 give 50.5.
        /// </summary>
        public decimal? Delta => CurrentValue - PreviousValue;

        public override bool IsInputComplete => CurrentValue != null && PreviousValue != null;

        /// <summary>
        /// One reading is enough to count as present, while completeness needs both.
        /// </summary>
        public override bool HasValue => CurrentValue != null || PreviousValue != null;
    }
}
