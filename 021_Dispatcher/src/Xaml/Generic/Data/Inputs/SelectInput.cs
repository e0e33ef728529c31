/*
 * Backs a pick-from-list field whose choice applies at once. Setting SelectedItem writes the
 * item's Val into Value and announces IsInputComplete; completeness means an item is chosen.
 */
using System;
using System.Collections.Generic;
using Garvifen.BusinessObjects.GenericPageProperties;

namespace Dispatcher.Xaml.Generic.Data.Inputs
{
    public class SelectInput : BaseInput, ISelectValue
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

        private LiveValue _selectedItem;
        public LiveValue SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;
                // Clearing the selection also sets Value to null, unlike LookupListInput, which
                // keeps its text.
                SilentSetInputValue(value?.Val);
                OnPropertyChanged("IsInputComplete");
            }
        }

        /// <summary>
        /// True, so a tap on an item selects it straight away.
        /// </summary>
        public bool InstantSelect => true;
        public string HeaderDescription { get; set; }
        public List<LiveValue> ItemsList { get; set; }
        public override bool IsInputComplete => SelectedItem != null;

        private void SilentSetInputValue(string value)
        {
            _value = value;
            OnPropertyChanged("Value");
        }

        public override bool HasValue => !String.IsNullOrEmpty(Value);
    }
}
