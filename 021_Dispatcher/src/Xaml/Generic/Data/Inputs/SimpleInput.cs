/*
 * Plain text field carrying masks, keyboard type and placeholder for its input control. It has a
 * value when the text is non-empty; completeness is left to BaseInput.
 */
using System;
using Garvifen.BusinessObjects.Enums;

namespace Dispatcher.Xaml.Generic.Data.Inputs
{
    public class SimpleInput : BaseInput
    {
        private string _value;
        public string Value
        {
            get { return _value; }
            set
            {
                _value = value;
                OnPropertyChanged("Value");
            }
        }

        public string DisplayPattern { get; set; }
        public string CompleteMask { get; set; }
        public string ProcessMask { get; set; }
        public string FullMask { get; set; }
        public bool AutoShift { get; set; }
        public bool CapsLocked { get; set; }
        public KeyboardType KeyboardType { get; set; }
        public string PlaceHolderText { get; set; }

        public override bool HasValue => !String.IsNullOrEmpty(Value);
    }
}
