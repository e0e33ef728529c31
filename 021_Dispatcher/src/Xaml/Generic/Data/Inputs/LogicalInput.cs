/*
 * Yes/no answer held as a nullable bool: null means unanswered, and either true or false makes it
 * both present and complete.
 */
namespace Dispatcher.Xaml.Generic.Data.Inputs
{
    public class LogicalInput : BaseInput
    {
        private bool? _value;

        public bool? Value
        {
            get { return _value; }
            set
            {
                _value = value;
                OnPropertyChanged("Value");
                OnPropertyChanged("IsInputComplete");
            }
        }

        public override bool IsInputComplete => Value != null;

        public override bool HasValue => Value != null;
    }
}
