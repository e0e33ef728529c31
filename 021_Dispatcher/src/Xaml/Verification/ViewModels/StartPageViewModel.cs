/*
 * Backs the verification start page. NextCommand is created on Load, is enabled only while
 * ClientServiceManager.CanBeVerified, and is dropped on Unload. Executing it requests limits for
 * the current services inside a loading window. If verification is allowed and methods exist, the
 * method-choice popup opens; otherwise the response's error text or message 2150 is shown.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Controls.Commands;
using Dispatcher.Helpers;
using Dispatcher.Xaml.Verification.ParameterModels;
using Interfaces;
using Interfaces.ClientService;
using Garvifen.BusinessObjects.Client;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Verification;
using Utilities;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Xaml.Verification.ViewModels
{
    public class StartPageViewModel
        : PageVM
        , IViewModelWithParameter<PayServicesModel>
    {
        #region Fields

        private PayServicesModel _pageParameter;
        private RelayCommand _nextCommand;
        private readonly IVerificationProcess _verificationProcess;

        #endregion


        #region Constructor

        public StartPageViewModel()
        {
            _verificationProcess = DependencyManager.Resolve<IVerificationProcess>();
        }

        #endregion

        /// <summary>
        /// Services passed in the page parameter take precedence; without them every client service
        /// is used.
        /// </summary>
        private IEnumerable<IClientService> Services => PageParameter?.Services ?? ClientServiceManager.ClientServices;

        #region Properties

        public RelayCommand NextCommand
        {
            get { return _nextCommand; }
            set
            {
                _nextCommand = value;
                NotifyPropertyChanged(nameof(NextCommand));
            }
        }

        #endregion

        #region IViewModelWithParameter

        public PayServicesModel PageParameter
        {
            get { return _pageParameter; }
            set
            {
                _pageParameter = value;
                NotifyPropertyChanged(nameof(PageParameter));
            }
        }

        #endregion

        #region Methods

        #region Command implementations

        private void NextExecute(object obj)
        {
            WrapToLoadingWindow(
                () => _verificationProcess.GetLimits(Services),
                response =>
                {
                    // The process decides from the limits response whether verification may
                    // proceed.
                    bool result = _verificationProcess.HandleIsVerificationAllowed(response);


                    // The loading window is closed before any popup or message appears.
                    UIDispatcher.CloseDialogWindow();

                    if (result && response.Data.VerificationMethods.Any())
                    {
                        // Opening the popup is posted to the UI thread at Normal priority.
                        Run.OnUiThread(null, () => UIDispatcher.ShowMessageBox(new ChooseMethod()), System.Windows.Threading.DispatcherPriority.Normal);

                        return;
                    }

                    // A server error message is shown, with translation attempted, before the
                    // generic fallback.
                    if (!string.IsNullOrEmpty(response?.Data?.ErrorMessage))
                    {
                        UIDispatcher.ShowInfoMessageBoxWithTryTranslate(response.Data.ErrorMessage);
                        return;
                    }

                    // Reached when verification is not allowed or no methods came back, and the
                    // server gave no error text.
                    UIDispatcher.ShowTextMessageBox(2150, 30, true);
                });
        }

        #endregion

        #region Page implementations

        public override void Load()
        {
            base.Load();
            NextCommand = new RelayCommand(NextExecute, o => ClientServiceManager.CanBeVerified);
        }

        public override void Unload()
        {
            base.Unload();
            NextCommand = null;
        }

        #endregion

        #endregion
    }
}
