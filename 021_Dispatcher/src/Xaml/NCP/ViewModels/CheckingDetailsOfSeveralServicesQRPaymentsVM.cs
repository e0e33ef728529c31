/*
 * Logic for the page that checks several QR service payments. Next shows the validation window.
 * Then, off the UI thread, it builds the NCP start request and resolves the router for the current
 * payment method. It starts the NCP with loading the router's next page as the continuation.
 * Uninitialize clears the command and notifies the binding.
 */
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Controls.Commands;
using Dispatcher.Helpers;
using Dispatcher.Helpers.Router;
using System.Windows.Input;
using Utilities;

namespace Dispatcher.Xaml.NCP.ViewModels
{
    /// <summary>
    ///     A view model for CheckingDetailsOfSeveralServicesQRPayments xaml page
    /// </summary>
    public class CheckingDetailsOfSeveralServicesQRPaymentsVM : NcpBase, IUninitializableModel
    {
        #region Properties

        /// <summary>
        ///     command to go to next page
        /// </summary>
        public ICommand NextCommand { get; private set; }

        /// <summary>
        /// Read through ModuleContext on each access, not cached.
        /// </summary>
        public Interfaces.ClientService.IClientServiceManager ClientServiceManager => ModuleContext.ClientServiceManager;

        #endregion

        #region Constructor

        /// <summary>
        ///     A CheckingDetailsOfSeveralServicesQRPayments Xaml page View Model constructor
        /// </summary>
        public CheckingDetailsOfSeveralServicesQRPaymentsVM() : base()
        {
            NextCommand = new RelayCommand(ExecuteNextCommand);
        }

        #endregion

        #region Public methods

        public void Uninitialize()
        {
            NextCommand = null;
            // The notification lets the bound control pick up the null command.
            NotifyPropertyChanged("NextCommand");
        }

        #endregion

        #region Private methods

        private void ExecuteNextCommand(object o)
        {
            UIDispatcher.ShowValidationWindow();
            Run.OnBackgroundThread(() =>
            {
                var ncpRequest = CreateInStartNcpArgs();

                IPaymentMethodNavigationRouter router = RouterFactory.GetRouter(PageVM.ClientServiceContext.PayMethod);

                // The router is captured by the callback. StartNcp decides whether and when it
                // runs.
                StartNcp(ncpRequest, () => { router.LoadNextPage(UIDispatcher.CurrentPage); });
            });
        }

        #endregion
    }
}
