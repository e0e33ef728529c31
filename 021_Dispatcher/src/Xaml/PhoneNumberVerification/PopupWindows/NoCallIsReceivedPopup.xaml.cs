/*
 * When its button is clicked, runs the caller's OkAction and then executes the Validate window
 * command with a fixed code-generation key.
 */
using System;
using System.Windows;
using Dispatcher.Commands;
using Dispatcher.Context;
using Dispatcher.Controls.Containers;
using Interfaces.ClientService.Data;

namespace Dispatcher.Xaml.PhoneNumberVerification.PopupWindows
{
    /// <summary>
    /// Логика взаимодействия для NoCallIsReceivedPopup.xaml
    /// </summary>
    public partial class NoCallIsReceivedPopup : PopupBox
    {
        private IServiceVariableProxy userVariables;
        /// <summary>
        /// Fetched from the client service context on first use and cached for this instance.
        /// </summary>
        public IServiceVariableProxy UserVariables => userVariables ?? (userVariables = ModuleContext.ClientServiceContext.UserVariables);

        /// <summary>
        /// Действие при нажатии кнопки "Да"
        /// </summary>
        public Action OkAction { get; set; }

        public NoCallIsReceivedPopup()
        {
            InitializeComponent();
        }

        private void SendSms_Click(object sender, RoutedEventArgs e)
        {
            // The caller's action runs before the command, so whatever it sets up is in place when
            // validation starts.
            OkAction?.Invoke();
            WindowCommands.Validate.Execute("generate_welvito_code_ft");
        }
    }
}
