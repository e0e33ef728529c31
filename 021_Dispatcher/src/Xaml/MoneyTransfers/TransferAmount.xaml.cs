/*
 * Code-behind for the transfer amount page, bound to a cached TransferAmountVM and starting with
 * the minimum payable amount entered. It also offers a refund: the button shows a confirmation
 * dialog, and confirming it sets the refund_money_transfer variable, marks the page as refunding
 * and runs validation again. A successful validation then shows a refund-confirmed message instead
 * of moving on, while a failed one clears the refund mark before the base handling.
 */
using Dispatcher.Commands;
using Dispatcher.Controls;
using Dispatcher.Controls.Buttons;
using Dispatcher.Helpers;
using Dispatcher.Xaml.MoneyTransfers.ViewModels;
using Garvifen.BusinessObjects.Validation;
using System.Windows;

namespace Dispatcher.Xaml.MoneyTransfers
{
    /// <summary>
    /// Логика взаимодействия для TransferAmount.xaml
    /// </summary>
    public partial class TransferAmount
    {
        /// <summary>
        /// True from the dialog confirmation until a validation failure; it decides which branch
        /// ValidationComplete takes.
        /// </summary>
        private bool _returnTransfer;

        public TransferAmount()
        {
            InitializeComponent();

            // The input starts at PayMin, so the amount field opens at the minimum allowed
            // payment.
            ClientService.UserMoneyInput = ClientService.PayMin;
            ClientServiceContext.OverrideUids["payment_details_displayer_header"] = (int)ResourceBindingUids.SumEnter_MoneyTransfer;
        }

        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            var model = VariableCachedData.ModelFor<TransferAmountVM>();
            DataContext = model;
        }

        protected override void DialogOK(object sender) 
        {
            _returnTransfer = true;
            // This variable stays at 1 after a failed validation, since ValidationFailed resets
            // only the field.
            UserVariables["refund_money_transfer"] = 1;
            // В данном случае вместо перехода на следующую страницу выполняется повторная валидация
            WindowCommands.Validate.Execute(null);
        }

        private void ReturnTransferClick(object sender, RoutedEventArgs e)
        {
            UIDispatcher.ShowDialogWindowMessageBox((int)ResourceBindingUids.RefundMoneyConfirmation, 30, true, true, null, null, null, false);
        }

        protected override void ValidationComplete(ValidationParam parameters)
        {
            if (_returnTransfer)
            {
                UIDispatcher.ShowInfoMessageBox((int)ResourceBindingUids.TransferRefundConfirmed, 7, false, true, null, true, null, null);
            }
            else
            {
                base.ValidationComplete(parameters);
            }
        }

        protected override void ValidationFailed(ValidationParam parameters)
        {
            if (_returnTransfer)
            {
                _returnTransfer = false;
            }
            base.ValidationFailed(parameters);
        }
    }
}
