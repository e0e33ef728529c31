/*
 * Common contract for text-like input controls. A keyboard edits them through Add, ClearLast and
 * ClearAll, and they expose text, limits, input type and completion state with property-change
 * notifications.
 */
using System.ComponentModel;

namespace Interfaces.UI.Interfaces
{
    public interface IBaseInput : INotifyPropertyChanged
    {
        /// <summary>
        /// MaxChars is nullable, so an input may have no limit value set.
        /// </summary>
        int? MaxChars { get; set; }
        string Text { get; set; }
        object Tag { get; set; }
        bool IsEmpty { get; }
        string Name { get; set; }
        Garvifen.BusinessObjects.Enums.KeyboardType InputType { get; set; }
        bool IsComplete { get; }

        void Add(string value);

        void ClearLast();

        void ClearAll();

        void SetHighlight(bool value);
    }
}
