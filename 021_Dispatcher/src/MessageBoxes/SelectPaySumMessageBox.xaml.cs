using System;
using System.Windows;
using Dispatcher.Helpers;
using Dispatcher.Context;

namespace Dispatcher.MessageBoxes
{
    /// <summary>
    /// Offers a sum to pay for the current service (paySum): Pay sets it as the amount, Other sum opens the amount keyboard.
    /// </summary>
    public partial class SelectPaySumMessageBox
    {
        public SelectPaySumMessageBox(decimal paySum)
        {
            InitializeComponent();
            _paySum = paySum;
            Message.Text = $"Сума до сплати: {paySum:N2} грн.";
            PayButton.Content = $"Сплатити {paySum:N2}";
        }

        private readonly decimal _paySum;

        private void PayClick(object sender, RoutedEventArgs e)
        {
            ModuleContext.ClientServiceManager.CurrentItem.UserMoneyInput = _paySum;
            UIDispatcher.CloseDialogWindow();
        }

        private void OtherSumClick(object sender, RoutedEventArgs e)
        {
            UIDispatcher.CloseDialogWindow();
            UIDispatcher.ShowMoneyInputKeyboard(ModuleContext.ClientServiceManager.CurrentItem);
        }
    }
}
