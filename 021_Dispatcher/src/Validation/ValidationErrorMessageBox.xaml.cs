using System;
using System.Windows;
using Dispatcher.Helpers;
using Dispatcher.Context;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Validation
{
    /// <summary>
    /// The box a service asks for with use_validation_error_message_box: the validation refused the payment; shows the message the server gave (validate_message) or a general one.
    /// </summary>
    public partial class ValidationErrorMessageBox
    {
        public ValidationErrorMessageBox()
        {
            InitializeComponent();
            Message.Text = ModuleContext.ClientServiceManager.CurrentItem?.Variables.ValueFor<string>("validate_message")
                           ?? "Перевірка даних не пройдена, оплата неможлива.";
        }

        private void CloseClick(object sender, RoutedEventArgs e)
        {
            UIDispatcher.CloseDialogWindow();
        }
    }
}
