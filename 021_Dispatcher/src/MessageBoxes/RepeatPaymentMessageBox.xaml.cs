using System;
using System.Windows;
using Dispatcher.Helpers;
using Interfaces.ClientService;

namespace Dispatcher.MessageBoxes
{
    /// <summary>
    /// Asks whether a bill of the batch that was paid before is to be paid again: Yes selects it for payment.
    /// </summary>
    public partial class RepeatPaymentMessageBox
    {
        public RepeatPaymentMessageBox(IClientService clientService)
        {
            InitializeComponent();
            _clientService = clientService;
        }

        private readonly IClientService _clientService;

        private void YesClick(object sender, RoutedEventArgs e)
        {
            _clientService.IsUserSelected = true;
            UIDispatcher.CloseDialogWindow();
        }

        private void NoClick(object sender, RoutedEventArgs e)
        {
            UIDispatcher.CloseDialogWindow();
        }
    }
}
