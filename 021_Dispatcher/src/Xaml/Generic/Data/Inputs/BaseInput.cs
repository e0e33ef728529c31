using System.ComponentModel;

namespace Dispatcher.Xaml.Generic.Data.Inputs
{
    /// <summary>
    /// One field of the generic page, built from a server Property by PropertiesMapperProfile and
    /// mapped back to one when the page is sent. Each kind says when it has a value and when its
    /// entry is complete.
    /// </summary>
    public abstract class BaseInput : INotifyPropertyChanged
    {
        private bool _showInput;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Key { get; set; }

        /// <summary>
        /// The field's caption.
        /// </summary>
        public string DisplayValue { get; set; }

        public string DetailedDescription { get; set; }

        /// <summary>
        /// A required field must be complete; an optional one may also stay empty.
        /// </summary>
        public bool IsRequired { get; set; }

        public virtual bool IsAutoProcced { get; set; }

        /// <summary>
        /// Set to open the field's input (keyboard or list) without the client touching it.
        /// </summary>
        public bool ShowInput
        {
            get { return _showInput; }
            set
            {
                _showInput = value;
                OnPropertyChanged("ShowInput");
            }
        }

        public abstract bool HasValue { get; }

        /// <summary>
        /// By default any value completes the entry.
        /// </summary>
        public virtual bool IsInputComplete => HasValue;

        /// <summary>
        /// Whether the field lets the page go on and is sent: a complete entry, or an optional
        /// field left empty.
        /// </summary>
        public bool IsComplete => IsInputComplete || (!IsRequired && !HasValue);

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
