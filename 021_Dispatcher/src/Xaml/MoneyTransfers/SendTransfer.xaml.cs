/*
 * Code-behind for the send-transfer page: it resets the last service variables while keeping the
 * saved recipient phone, and registers a global validation-failure hook. The hook shows a
 * recipient-not-found popup when that flag variable is present, removes the flag and returns true;
 * otherwise it returns false. The Next button opens the amount entry page.
 */
using Dispatcher.Commands;
using Dispatcher.Helpers;
using Dispatcher.Xaml.MoneyTransfers.PopUps;
using Garvifen.BusinessObjects.Validation;
using System;
using System.Collections.Generic;
using System.Windows;
using Dispatcher.Controls.Commands;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Xaml.MoneyTransfers
{
    /// <summary>
    /// Логика взаимодействия для SendTransfer.xaml
    /// </summary>
    public partial class SendTransfer
    {
        public SendTransfer()
        {
            // Read before ClearLastServiceVariables so the phone survives the reset; it is written
            // back only when it was not null.
            var savedPhone = UserVariables["dest_phone_number"];
            ClientServiceContext.ClearLastServiceVariables();
            InitializeComponent();
            if (savedPhone != null)
            {
                UserVariables["dest_phone_number"] = savedPhone;
            }
            // Stored in the global variables as a Func, so validation code elsewhere can call this
            // page's handler.
            GlobalVariables.SetValue("ValidationFailedAction", new Func<ValidationParam, bool>(OnValidationFailed));
        }

        private void NextButtonClick(object sender, RoutedEventArgs e)
        {
            UIDispatcher.LoadServiceAmountEnterPage();
        }

        private bool OnValidationFailed(ValidationParam parameters)
        {
            if (Variables.HasVariable("money_transfers_recipient_not_found"))
            {
                UIDispatcher.ShowMessageBox(new RecipientNotFound(), 60, true, false, true);
                Variables.Remove("money_transfers_recipient_not_found");
                return true;
            }
            return false;
        }
    }
}
