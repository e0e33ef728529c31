/*
 * Asks the customer whether to pay an amount smaller than required. Pay raises the
 * dialog-completed event, and the other button closes the dialog through the window command.
 */
using Dispatcher.Context;
using Dispatcher.Controls.Base;
using Dispatcher.Controls.Containers;
using Interfaces.ClientService;
using log4net;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Utilities;

namespace Dispatcher.MessageBoxes
{
    [SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
    public partial class MessageBoxAmountWasNotPaidInFull
    {
        protected static readonly ILog Logger = LogManager.GetLogger("MessageBoxAmountWasNotPaidInFull");

        /// <summary>
        /// Read on each access, so it reflects the manager's current item at that moment rather
        /// than at construction.
        /// </summary>
        public IClientService CurrentService => ModuleContext.ClientServiceManager.CurrentItem;

        public MessageBoxAmountWasNotPaidInFull()
            : base()
        {
            InitializeComponent();
        }

        private void Pay_Click(
            object sender,
            RoutedEventArgs e
        )
        {
            Logger.Info("Клієнт обрав сплатити не повну суму. ");
            RaiseDialogCompletedEvent();
        }

        private void Close_Click(
            object sender,
            RoutedEventArgs e
        )
        {
            Logger.Info("Клієнт обрав опцію \"ВНЕСТИ ЩЕ\".");
            Commands.WindowCommands.CloseDialogWindow.Execute(null);
        }
    }
}
