using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

using Interfaces.ClientService;

using Dispatcher.AnimationKeyboards.AutoComplete;

using Utilities.ExtensionHelpers;

namespace Dispatcher.AnimationKeyboards
{
    /// <summary>
    /// Text keyboard with suggestions. The list holds the entries of the keyboard's language
    /// ("EntriesUA", "EntriesRU", "EntriesEN") whose name starts with the typed text, ignoring
    /// case. A picked entry's Value is written to the input and handed to the next callback.
    /// </summary>
    public partial class AutoCompleteKeyboard
    {
        private AutoCompleteEntry[] _entriesUA = new AutoCompleteEntry[0];
        private AutoCompleteEntry[] _entriesRU = new AutoCompleteEntry[0];
        private AutoCompleteEntry[] _entriesEN = new AutoCompleteEntry[0];
        private bool _picking;

        public AutoCompleteKeyboard()
        {
            InitializeComponent();
            KB.CultureChanged += (sender, args) => UpdateSuggestions();
        }

        protected override void OnShowKeyboard(Dictionary<string, object> parameters, IClientService clientService)
        {
            _entriesUA = ToArray(parameters.SafeValue("EntriesUA"));
            _entriesRU = ToArray(parameters.SafeValue("EntriesRU"));
            _entriesEN = ToArray(parameters.SafeValue("EntriesEN"));

            KB.AttachedControl = AttachedControl;
            UpdateSuggestions();
        }

        protected override void OnHideKeyboard()
        {
            KB.AttachedControl = null;
            Suggestions.ItemsSource = null;
        }

        /// <summary>
        /// Entries of the keyboard's culture (English for any other) that start with text.
        /// </summary>
        public IEnumerable<AutoCompleteEntry> Matches(string text)
        {
            var cultureName = KB.Culture?.Name;
            var entries = cultureName == "uk-UA" ? _entriesUA
                : cultureName == "ru-RU" ? _entriesRU
                : _entriesEN;

            return string.IsNullOrEmpty(text)
                ? entries
                : entries.Where(x => x.DisplayName != null && x.DisplayName.StartsWith(text, StringComparison.CurrentCultureIgnoreCase));
        }

        private static AutoCompleteEntry[] ToArray(object entries)
        {
            return (entries as IEnumerable<AutoCompleteEntry>)?.ToArray() ?? new AutoCompleteEntry[0];
        }

        private void UpdateSuggestions()
        {
            if (_picking)
                return;

            Suggestions.ItemsSource = Matches(AttachedControl?.Text).ToArray();
        }

        protected override void OnAttachedTextChanged()
        {
            UpdateSuggestions();
        }

        private void SuggestionSelected(object sender, SelectionChangedEventArgs e)
        {
            var entry = Suggestions.SelectedItem as AutoCompleteEntry;
            if (entry == null || AttachedControl == null)
                return;

            // While the pick is written, the list being clicked is not rebuilt.
            _picking = true;
            AttachedControl.Text = entry.Value;
            _picking = false;
            Complete(entry.Value);
        }
    }
}
