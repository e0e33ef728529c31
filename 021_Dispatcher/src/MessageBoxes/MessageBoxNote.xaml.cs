using System;
using System.Windows;
using Dispatcher.Helpers;

namespace Dispatcher.MessageBoxes
{
    /// <summary>
    /// A note (formatted text) with an OK button.
    /// </summary>
    public partial class MessageBoxNote
    {
        public MessageBoxNote()
        {
            InitializeComponent();
        }

        private void CloseClick(object sender, RoutedEventArgs e)
        {
            UIDispatcher.CloseDialogWindow();
        }
    }
}
