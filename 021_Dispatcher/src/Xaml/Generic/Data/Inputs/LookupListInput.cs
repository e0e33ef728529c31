/*
 * Backs a searchable list field. The typed Value doubles as the Filter, and each assignment to it
 * raises LivePropertyChanged so the list can be filtered again. Choosing an item copies its Val
 * into Value through a private path that skips that event, so selecting does not trigger another
 * filter pass. Completeness depends only on a selection existing, not on the text.
 */
using System;
using System.Collections.Generic;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Enums;
using Garvifen.BusinessObjects.GenericPageProperties;

namespace Dispatcher.Xaml.Generic.Data.Inputs
{
    public class LookupListInput : BaseInput, ILiveValue, ISelectValue
    {
        private string _value;
        public string Value
        {
            get { return _value; }
            set
            {
                _value = value;
                // The live event fires before the ordinary Value notification.
                OnLivePropertyChanged();
                OnPropertyChanged("Value");
            }
        }

        private LiveValue _selectedItem;
        public LiveValue SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;
                // Clearing the selection leaves the typed text in place, but the field becomes
                // incomplete.
                if (value != null)
                    SilentSetInputValue(value.Val);
                OnPropertyChanged("IsInputComplete");
            }
        }

        /// <summary>
        /// False here, so the chosen item is not applied immediately on tap, unlike SelectInput.
        /// </summary>
        public bool InstantSelect => false;

        private string _headerDescription;

        public string HeaderDescription
        {
            get { return _headerDescription; }
            set
            { 
                _headerDescription = value;
                OnPropertyChanged("HeaderDescription");
            }
        }
        public List<LiveValue> ItemsList { get; set; }

        public string DisplayPattern { get; set; }
        public string CompleteMask { get; set; }
        public string ProcessMask { get; set; }
        public string FullMask { get; set; }
        public bool AutoShift { get; set; }
        public bool CapsLocked { get; set; }

        public override bool IsInputComplete => SelectedItem != null;

        public KeyboardType KeyboardType { get; set; }
        public event EventHandler LivePropertyChanged;
        public string Filter => Value;

        /// <summary>
        /// Writes the field directly so LivePropertyChanged is not raised for selection-driven
        /// changes.
        /// </summary>
        private void SilentSetInputValue(string value)
        {
            _value = value;
            OnPropertyChanged("Value");
        }

        protected virtual void OnLivePropertyChanged()
        {
            LivePropertyChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Typed text alone counts as a value even with no item selected.
        /// </summary>
        public override bool HasValue => !String.IsNullOrEmpty(Value);
    }
}
