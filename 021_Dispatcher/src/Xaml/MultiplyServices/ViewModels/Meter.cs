using System.ComponentModel;

namespace Dispatcher.Xaml.MultiplyServices.ViewModels
{
    /// <summary>
    /// A meter shown on the counters page: the client edits NewValue, which may not be below
    /// OldValue.
    /// </summary>
    public class Meter : INotifyPropertyChanged
    {
        private decimal _newValue;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Number { get; set; }

        public string Name { get; set; }

        public decimal OldValue { get; set; }

        public decimal NewValue
        {
            get { return _newValue; }
            set
            {
                if (_newValue == value)
                {
                    return;
                }
                _newValue = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(NewValue)));
            }
        }
    }
}
