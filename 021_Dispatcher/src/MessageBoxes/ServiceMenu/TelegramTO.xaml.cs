using System;
using System.Windows;
using Dispatcher.Helpers;

namespace Dispatcher.MessageBoxes.ServiceMenu
{
    /// <summary>
    /// Tells the technician that the technical inspection is confirmed through the Telegram bot (the service menu records no local inspection then).
    /// </summary>
    public partial class TelegramTO
    {
        public TelegramTO()
        {
            InitializeComponent();
        }

        private void CloseClick(object sender, RoutedEventArgs e)
        {
            UIDispatcher.CloseDialogWindow();
        }
    }
}
