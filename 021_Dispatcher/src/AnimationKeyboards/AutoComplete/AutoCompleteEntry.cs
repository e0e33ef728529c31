namespace Dispatcher.AnimationKeyboards.AutoComplete
{
    /// <summary>
    /// One suggestion of the AutoCompleteKeyboard: DisplayName is what the list shows and what the
    /// typed text is matched against, Value is written to the input when it is picked. Entries of
    /// different languages for the same thing share one ID.
    /// </summary>
    public class AutoCompleteEntry
    {
        public AutoCompleteEntry(string id, string displayName, string value)
        {
            ID = id;
            DisplayName = displayName;
            Value = value;
        }

        public string ID { get; }

        public string DisplayName { get; }

        public string Value { get; }

        public override string ToString()
        {
            return DisplayName;
        }
    }
}
