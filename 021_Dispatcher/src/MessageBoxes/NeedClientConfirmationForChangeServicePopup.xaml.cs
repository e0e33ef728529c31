using System;
using System.Windows;
using Dispatcher.Helpers;
using Dispatcher.Context;

namespace Dispatcher.MessageBoxes
{
    /// <summary>
    /// Change can be put on this service only for a confirmed client: Continue adds the service (its confirmation follows), Cancel returns the bill.
    /// </summary>
    public partial class NeedClientConfirmationForChangeServicePopup
    {
        public NeedClientConfirmationForChangeServicePopup(Action addService)
        {
            InitializeComponent();
            _addService = addService;
        }

        private readonly Action _addService;

        private void ContinueClick(object sender, RoutedEventArgs e)
        {
            UIDispatcher.CloseDialogWindow();
            _addService?.Invoke();
        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            UIDispatcher.CloseDialogWindow();
            ModuleContext.CashValidator?.ReturnBill();
        }
    }
}
