/*
 * Adds mask, codes and label text to the base input.
 */
using System.ComponentModel;

namespace Interfaces.UI.Interfaces
{
    public interface IPhoneInput : IBaseInput, INotifyPropertyChanged
    {
        string Mask { get; set; }
        string Codes { get; set; }
        string LabelText { get; set; }
    }
}
