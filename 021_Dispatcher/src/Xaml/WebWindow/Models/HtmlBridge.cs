/*
 * Exposes three methods to page script through COM visibility. Each call raises the matching .NET
 * event, and PrintCheck carries the script's string in Check. When no handler is attached, the
 * null-conditional invoke does nothing.
 */
using System;
using System.Runtime.InteropServices;

namespace Dispatcher.Xaml.WebWindow.Models
{
   public class PrintEventArgs:EventArgs
    {
        public string Check { get; set; }
    }

    [ComVisible(true)]
    public class HtmlBridge
    {
        public event EventHandler<PrintEventArgs> PrintCheckClicked;
        public event EventHandler ReturnToServicesClicked;
        public event EventHandler InsertCharityClicked;

        public void PrintCheck(string source)
        {
            PrintCheckClicked?.Invoke(this, new PrintEventArgs() { Check = source });
        }

        public void ReturnToPaymentMenu()
        {
            ReturnToServicesClicked?.Invoke(this, EventArgs.Empty);
        }

        public void InsertCharityMenu()
        {
            InsertCharityClicked?.Invoke(this, EventArgs.Empty);
        }
    }
}
