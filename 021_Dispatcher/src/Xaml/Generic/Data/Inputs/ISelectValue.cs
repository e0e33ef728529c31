using System.Collections.Generic;
using Garvifen.BusinessObjects.GenericPageProperties;

namespace Dispatcher.Xaml.Generic.Data.Inputs
{
    /// <summary>
    /// A field whose value is picked from a list in SelectKeyValuePopup.
    /// </summary>
    public interface ISelectValue
    {
        string Key { get; }

        string DisplayValue { get; }

        string HeaderDescription { get; }

        string DetailedDescription { get; }

        List<LiveValue> ItemsList { get; set; }

        LiveValue SelectedItem { get; set; }

        /// <summary>
        /// The pick sends the page at once.
        /// </summary>
        bool InstantSelect { get; }
    }
}
