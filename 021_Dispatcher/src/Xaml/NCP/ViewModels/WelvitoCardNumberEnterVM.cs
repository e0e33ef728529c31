/*
 * Backs a card-number entry page. For a single service, Next goes straight to the payment method's
 * next page. In multi-service mode it first starts the NCP on a background thread with the default
 * window handling, and moves on through the router only if the start succeeds.
 */
using System.Windows.Input;
using Dispatcher.Commands;
using Dispatcher.Controls;
using Dispatcher.Controls.Commands;
using Dispatcher.Helpers;
using Dispatcher.Helpers.Router;
using Utilities;

namespace Dispatcher.Xaml.NCP.ViewModels
{
    public class WelvitoCardNumberEnterVM : NcpBase, IUninitializableModel
    {
        public WelvitoCardNumberEnterVM()
        {
            NextCommand = new RelayCommand(ExecuteNextCommand);
        }

        public ICommand NextCommand { get; set; }

        /// <summary>
        /// Clears the command and notifies bindings when the page is torn down.
        /// </summary>
        public void Uninitialize()
        {
            NextCommand = null;
            NotifyPropertyChanged(nameof(NextCommand));
        }

        private void ExecuteNextCommand(object o)
        {
            if (!ClientServiceContext.IsMultiService)
            {
                WindowCommands.PaymentMethodLoadNextPage.Execute(o);
                return;
            }

            Run.OnBackgroundThread(() =>
            {
                var args = CreateInStartNcpArgs();

                var router = RouterFactory.GetRouter(ClientServiceContext.PayMethod);

                StartNcp(args, () =>
                {
                    router.LoadNextPage(UIDispatcher.CurrentPage);
                });
            }, 2);
        }
    }
}
