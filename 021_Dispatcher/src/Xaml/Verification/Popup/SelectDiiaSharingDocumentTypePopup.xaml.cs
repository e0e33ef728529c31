using Dispatcher.Helpers;

namespace Dispatcher.Xaml.Verification.Popup
{
    /// <summary>
    /// Popup in which the client picks the document to share through Diia. Closing it lets a
    /// paused payment go on (MoneyReceivePage).
    /// </summary>
    public partial class SelectDiiaSharingDocumentTypePopup : Dispatcher.Controls.Page
    {
        public SelectDiiaSharingDocumentTypePopup()
        {
            InitializeComponent();
        }

        /// <summary>
        /// When the page timer runs out, the popup is closed.
        /// </summary>
        public override void TimerTimeout()
        {
            UIDispatcher.CloseDialogWindow();
        }
    }
}
