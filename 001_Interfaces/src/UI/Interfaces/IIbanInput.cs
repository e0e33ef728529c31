/*
 * Adds mask, pattern and unmasked-text properties to the base input.
 */
using System.ComponentModel;

namespace Interfaces.UI.Interfaces
{
    /// <summary>
    /// INotifyPropertyChanged is already inherited through IBaseInput; listing it again has no
    /// effect.
    /// </summary>
    public interface IIbanInput : IBaseInput, INotifyPropertyChanged
    {
        string FullMask { get; set; }
        string CompleteMask { get; set; }
        string ProcessMask { get; set; }
        string DisplayPattern { get; set; }
        string Mask { get; set; }

        string TextWithoutMask { get; set; }
    }
}
