/*
 * WPF routed event data carrying a dialog result that is given at construction.
 */
using System.Windows;

namespace Interfaces.Event.Dialog
{
    public class DialogEventArgs : RoutedEventArgs
    {
        public DialogEventArgs(DialogResult result)
        {
            Result = result;
        }

        public DialogResult Result { get; set; }
    }
}
