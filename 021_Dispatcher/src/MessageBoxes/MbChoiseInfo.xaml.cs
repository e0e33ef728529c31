/*
 * Shows a translated message in a dialog. Setting MessageUid writes LanguageContext's translation
 * straight into MessageText, not through a binding. Close only closes the dialog; Cancel also runs
 * CancelAction when one is set.
 */
using System;
using System.Windows;
using Dispatcher.Helpers;

namespace Dispatcher.MessageBoxes
{
    /// <summary>
    /// An information message (the text under MessageUid) the customer accepts with OK or leaves with CancelAction.
    /// </summary>
    public partial class MbChoiseInfo
    {
        public MbChoiseInfo()
        {
            InitializeComponent();
        }

        private int _messageUid;

        public Action CancelAction { get; set; }

        public int MessageUid
        {
            get { return _messageUid; }
            set
            {
                _messageUid = value;
                MessageText.Text = LanguageContext.Translate(value);
            }
        }

        private void CloseClick(object sender, RoutedEventArgs e)
        {
            UIDispatcher.CloseDialogWindow();
        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            // The dialog is closed first, so CancelAction runs after it is gone.
            UIDispatcher.CloseDialogWindow();
            CancelAction?.Invoke();
        }
    }
}
