using System;
using System.Windows;
using Dispatcher.Helpers;

namespace Dispatcher.MessageBoxes
{
    /// <summary>
    /// Tells the client that the chosen service is not available now.
    /// </summary>
    public partial class ServiceDisabledPopup
    {
        public ServiceDisabledPopup()
        {
            InitializeComponent();
        }

        private void CloseClick(object sender, RoutedEventArgs e)
        {
            UIDispatcher.CloseDialogWindow();
        }
    }
}
