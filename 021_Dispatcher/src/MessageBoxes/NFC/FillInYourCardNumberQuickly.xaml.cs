using System;
using System.Windows;
using Dispatcher.Helpers;

namespace Dispatcher.MessageBoxes.NFC
{
    /// <summary>
    /// Tells the client that the card number can be filled in by touching the card to the NFC reader.
    /// </summary>
    public partial class FillInYourCardNumberQuickly
    {
        public FillInYourCardNumberQuickly()
        {
            InitializeComponent();
        }

        private void CloseClick(object sender, RoutedEventArgs e)
        {
            UIDispatcher.CloseDialogWindow();
        }
    }
}
