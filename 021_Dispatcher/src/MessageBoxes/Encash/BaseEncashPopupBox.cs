using System.Windows;
using Dispatcher.Controls.Containers;
using Dispatcher.Helpers;

namespace Dispatcher.MessageBoxes.Encash
{
    /// <summary>
    /// A dialog of the encashment in the service menu. BanknoteMoveIntervalMinutes is the wait
    /// before banknotes may be moved again; the OK button closes the dialog.
    /// </summary>
    public class BaseEncashPopupBox : PopupBox
    {
        public int BanknoteMoveIntervalMinutes { get; set; }

        protected void OKButtonClick(object sender, RoutedEventArgs e)
        {
            UIDispatcher.CloseDialogWindow();
        }
    }
}
