/*
 * Logic for the page that checks several POS payments. Next shows the validation window. Then, on
 * a background thread, it builds the NCP start request, picks the router for the current payment
 * method, and starts the NCP. Loading the router's next page is passed as the continuation.
 * Uninitialize drops the command and notifies the binding.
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
    ///     A view model for CheckingDetailsOfSeveralPOSPayments xaml page
    /// </summary>
    public class CheckingDetailsOfSeveralPOSPaymentsViewModel : NcpBase, IUninitializableModel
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
        ///     A CheckingDetailsOfSeveralPOSPayments Xaml page View Model constructor
        /// </summary>
        public CheckingDetailsOfSeveralPOSPaymentsViewModel() : base()
        {
            NextCommand = new RelayCommand(ExecuteNextCommand);
        }

        #endregion

        #region Public methods

        public void Uninitialize()
        {
            NextCommand = null;
            // Raising the notification makes the bound control see the null command.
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

                // The router is resolved before StartNcp, so the callback captures it. When the
                // callback runs is decided by StartNcp.
                StartNcp(ncpRequest, () => { router.LoadNextPage(UIDispatcher.CurrentPage); });
            });
        }

        #endregion
    }
}
