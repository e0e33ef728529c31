using System;
using System.Windows;
using Dispatcher.Helpers;

namespace Dispatcher.MessageBoxes
{
    /// <summary>
    /// A picture with an OK button.
    /// </summary>
    public partial class MessageBoxImageClass
    {
        public MessageBoxImageClass()
        {
            InitializeComponent();
        }

        private void CloseClick(object sender, RoutedEventArgs e)
        {
            // OK closes the dialog window that holds the picture.
            UIDispatcher.CloseDialogWindow();
        }
    }
}
