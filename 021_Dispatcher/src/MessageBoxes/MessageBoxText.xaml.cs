using System;
using System.Windows;
using Dispatcher.Helpers;

namespace Dispatcher.MessageBoxes
{
    /// <summary>
    /// A text message; ReturnToDefaultPage sends the customer to the default page when it closes.
    /// </summary>
    public partial class MessageBoxText
    {
        public MessageBoxText()
        {
            InitializeComponent();
        }

        public string Message { get; set; }

        public bool ReturnToDefaultPage { get; set; }

        private void CloseClick(object sender, RoutedEventArgs e)
        {
            if (ReturnToDefaultPage)
                UIDispatcher.LoadDefaultPage();
            else
                UIDispatcher.CloseDialogWindow();
        }

        public override void TimerTimeout()
        {
            if (ReturnToDefaultPage)
                UIDispatcher.LoadDefaultPage();
        }
    }
}
