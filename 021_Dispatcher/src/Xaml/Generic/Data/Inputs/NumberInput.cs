/*
 * Numeric amount with optional inclusive bounds; setting it announces IsInputComplete.
 */
namespace Dispatcher.Xaml.Generic.Data.Inputs
{
    public class NumberInput : BaseInput
    {
        private decimal? _value;
        public decimal? Value
        {
            get
            { return _value; }
            set
            {
                _value = value;
                OnPropertyChanged("Value");
                OnPropertyChanged("IsInputComplete");
            }
        }

        public decimal? MaxSum { get; set; }
        public decimal? MinSum { get; set; }

        public override bool IsInputComplete
        {
            get
            {
                if (Value == null)
                    return false;

                // With MinSum 10 and MaxSum 500, a value of 500 is complete, while 500.01 or 9.99
                // is not; a missing bound does not limit the value.
                if (MaxSum != null)
                    if (Value > MaxSum.Value)
                        return false;

                if (MinSum != null)
                    if (Value < MinSum.Value)
                        return false;

                return true;
            }
        }

        public override bool HasValue => Value != null;
    }
}
