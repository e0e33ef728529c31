/*
 * Logic for the page that checks several WELVITO service payments. The constructor records whether
 * more than one client service is present and shows the card number from page variables after
 * passing it through HidePan. Next only navigates through the router for the current payment
 * method, without starting an NCP. Uninitialize clears the command and notifies the binding.
 */
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Controls.Commands;
using Dispatcher.Helpers;
using Dispatcher.Helpers.Router;
using System.Windows.Input;
using Utilities.ExtensionHelpers;
using Utilities;

namespace Dispatcher.Xaml.NCP.ViewModels
{
    /// <summary>
    ///     A view model for WELVITO xaml page
    /// </summary>
    public class CheckingDetailsOfSeveralServicesWELVITOPaymentsViewModel : NcpBase, IUninitializableModel
    {
        #region Fields

        private bool _isSeveralServices;
        private string _welvitoCardNumber;

        #endregion

        #region Properties

        /// <summary>
        ///     command to go to next page
        /// </summary>
        public ICommand NextCommand { get; private set; }

        public bool IsSeveralServices
        {
            get { return _isSeveralServices; }
            set
            {
                // Equal values return early, so no change notification is raised.
                if (_isSeveralServices == value)
                    return;

                _isSeveralServices = value;
                NotifyPropertyChanged("IsSeveralServices");
            }
        }

        public string WelvitoCardNumber
        {
            get { return _welvitoCardNumber; }
            set
            {
                // Same early return, so setting the same number raises nothing.
                if (_welvitoCardNumber == value)
                    return;

                _welvitoCardNumber = value;
                NotifyPropertyChanged("WelvitoCardNumber");
            }
        }

        public Interfaces.ClientService.IClientServiceManager ClientServiceManager => ModuleContext.ClientServiceManager;

        #endregion

        #region Constructor

        /// <summary>
        ///     A checkingDetailsOfSeveralServicesWELVITO Payments Xaml page View Model constructor
        /// </summary>
        public CheckingDetailsOfSeveralServicesWELVITOPaymentsViewModel() : base()
        {
            NextCommand = new RelayCommand(ExecuteNextCommand);

            // True only for two or more client services. Zero or one gives false.
            IsSeveralServices = ClientServiceManager.ClientServices.Count > 1;
            // If card_number is null, the null-conditional operators leave the number null.
            WelvitoCardNumber = PageVM.Variables["card_number"]?.ToString()?.HidePan();
        }

        #endregion

        #region Public methods

        public void Uninitialize()
        {
            NextCommand = null;
            NotifyPropertyChanged("NextCommand");
        }

        #endregion

        #region Private methods

        private void ExecuteNextCommand(object o)
        {
            // The router is chosen by the current payment method on each press.
            RouterFactory.GetRouter(PageVM.ClientServiceContext.PayMethod).LoadNextPage(UIDispatcher.CurrentPage);
        }

        #endregion
    }
}
