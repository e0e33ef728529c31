using System;
using System.Windows;
using Dispatcher.Helpers;
using System.Linq;
using Dispatcher.Context;
using Dispatcher.Xaml.MultiplyServices.ParameterModels;
using Garvifen.BusinessObjects.Payments;

namespace Dispatcher.MessageBoxes
{
    /// <summary>
    /// The receipt of an earlier payment (selectedPayment is its pay id) from the receipts of printPayments; Print prints it where printing is allowed.
    /// </summary>
    public partial class ReceiptPopup
    {
        public ReceiptPopup(PrintPaymentsModel printPayments, long selectedPayment)
        {
            InitializeComponent();
            // Null when printPayments, its Payments or the matching pay id is missing. The
            // not-found text then shows.
            _payment = printPayments?.Payments?.FirstOrDefault(p => p.PayID == selectedPayment);
            if (_payment?.Receipt != null)
                CheckDisplayer.Payments = new[] { _payment };
            else
                ReceiptText.Text = "Квитанцію не знайдено.";
            // Print is shown only for a found receipt whose printing is allowed. PrintClick relies
            // on this, because it uses _payment without a null check.
            PrintButton.Visibility = _payment?.Receipt != null && _payment.ReceiptPrintingAllowed ? Visibility.Visible : Visibility.Collapsed;
        }

        private readonly Payment _payment;

        private void PrintClick(object sender, RoutedEventArgs e)
        {
            // The popup closes before printing, so a failed print shows its message box alone.
            UIDispatcher.CloseDialogWindow();
            if (!ModuleContext.PaymentsReceiver.PrintCheck(_payment.Receipt))
                UIDispatcher.ShowInfoMessageBox("Не вдалося надрукувати квитанцію", 20);
        }

        private void CloseClick(object sender, RoutedEventArgs e)
        {
            UIDispatcher.CloseDialogWindow();
        }
    }
}
