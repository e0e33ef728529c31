using System;
using Dispatcher.Context;
using Dispatcher.Controls.Commands;
using Dispatcher.Helpers;
using Garvifen.BusinessObjects;

namespace Dispatcher.Commands
{
    /// <summary>
    /// Commands for a bill above what the chosen services can take (PaymentsReceiver's
    /// NeedAdditionalService): the client adds a service for the change, or the bill is returned.
    /// </summary>
    public static class ServiceCommands
    {
        /// <summary>
        /// Opens the choice of a service that takes the change.
        /// </summary>
        public static readonly Command LoadChangeSelectorWindowCommand = new Command(
            o =>
            {
                Utilities.Run.OnUiThread(null, () => WindowCommands.LoadMultiplyServices.Execute(null));
            });

        /// <summary>
        /// Asks whether to add a service for the change: yes opens the choice, no (or the timeout)
        /// returns the bill.
        /// </summary>
        public static readonly Command OpenFullChangeDialogWindow = new Command(
            o =>
            {
                UIDispatcher.ShowDialogWindowMessageBox(Uids.OpenFullChangeDialogMessage, 30, false, true,
                    approve: () => LoadChangeSelectorWindowCommand.Execute(),
                    reject: ReturnBill,
                    timeoutAction: ReturnBill);
            });

        private static void ReturnBill()
        {
            ModuleContext.CashValidator?.ReturnBill();
        }

        /// <summary>
        /// A command that code also runs without a parameter.
        /// </summary>
        public class Command : RelayCommand
        {
            public Command(Action<object> execute) : base(execute)
            {
            }

            public void Execute()
            {
                Execute(null);
            }
        }
    }
}
