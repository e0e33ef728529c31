/*
 * Adds masks, display pattern, shift and caps state, placeholder, label, icon and an active flag
 * to the base input. UnmaskedText, PublicKeyToCrypt and Culture are read-only.
 */
using System.ComponentModel;
using System.Globalization;
using Garvifen.BusinessObjects.CommunalProperties;

namespace Interfaces.UI.Interfaces
{
    /// <summary>
    /// INotifyPropertyChanged is already inherited through IBaseInput; repeating it changes
    /// nothing.
    /// </summary>
    public interface ITextInput : IBaseInput, INotifyPropertyChanged
    {
        string FullMask { get; set; }
        string CompleteMask { get; set; }
        string ProcessMask { get; set; }
        string DisplayPattern { get; set; }
        bool AutoShift { get; set; }
        bool CapsLocked { get; set; }
        string UnmaskedText { get; }
        string PublicKeyToCrypt { get; }
        string PlaceHolderText { get; set; }
        string LabelText { get; set; }
        bool IsActive { get; set; }
        InputIcon InputIcon { get; set; }
        CultureInfo Culture { get; }
    }
}
