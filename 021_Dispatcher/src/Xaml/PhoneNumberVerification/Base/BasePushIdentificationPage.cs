/*
 * Base page for push identification. Derived pages assign PushPoller, and this class reacts when
 * the client asks for another identification method or when validation completes. Choosing another
 * method checks whether a push poll is still running, waits for it off the UI thread, and leaves
 * for the FinTel verification page only if the client was not confirmed in the meantime. When an
 * account validation completes for a confirmed client, it routes to the next page for the pay
 * method and clears this page area from history.
 */
using System.Windows.Input;
using Dispatcher.Controls;
using Dispatcher.Controls.Commands;
using Dispatcher.Helpers;
using log4net;
using Interfaces.DB;
using Utilities;
using Dispatcher.Context;
using Interfaces.DB.Enums;
using Garvifen.BusinessObjects.NonCashPayments;
using Garvifen.BusinessObjects.Push;
using Utilities.ExtensionHelpers;
using Garvifen.BusinessObjects.Validation;
using PaymentModules;

namespace Dispatcher.Xaml.PhoneNumberVerification.Base
{
    public class BasePushIdentificationPage : Page
    {
        private IDBKioskData kioskData;
        /// <summary>
        /// Derived pages assign this; MonoPushIdentification creates a MonoPushPoller in its
        /// constructor. ChooseAnotherMethodClick reads it without a null check, so it must be set
        /// before that command can run.
        /// </summary>
        protected IBasePushPooller PushPoller;
        private ICommand _chooseAnotherMethodCommand;
        private bool _timeIsEnd;
        public override string PageArea => "PhoneNumberVerification";

        private readonly ILog Log = LogManager.GetLogger(typeof(BasePushIdentificationPage));

        private IDBKioskData KioskData => kioskData ?? (kioskData = DependencyManager.Resolve<IDBKioskData>());

        /// <summary>
        /// Both timing values are read from kiosk properties on every access. They fall back to 120
        /// and 5 when the property has no value.
        /// </summary>
        public int PushTimeout => KioskData.GetKioskProperty(KioskPropertyKeys.EndRequestTimeout).GetValueOrDefault(120);

        public int PushPollingInterval => KioskData.GetKioskProperty(KioskPropertyKeys.PushPollingInterval).GetValueOrDefault(5);

        public BasePushIdentificationPage()
        {
            ChooseAnotherMethodCommand = new RelayCommand(ChooseAnotherMethodClick);
        }

        public ICommand ChooseAnotherMethodCommand
        {
            get => _chooseAnotherMethodCommand;
            set
            {
                _chooseAnotherMethodCommand = value;
                NotifyPropertyChanged("ChooseAnotherMethodCommand");
            }
        }

        public bool TimeIsEnd
        {
            get => _timeIsEnd;
            set
            {
                if (_timeIsEnd == value)
                    return;

                _timeIsEnd = value;
                NotifyPropertyChanged("TimeIsEnd");
            }
        }

        private void ChooseAnotherMethodClick(object arg)
        {
            Log.Info("Клієнт обрав інший спосіб ідентифікації.");
            if (PushPoller.InPollProcess)
            {
                Log.Info("PushPoller в очікуванні відповіді від сервера...");
                UIDispatcher.ShowValidationWindow();
                // A poll that is still running may yet confirm the client. So the wait happens off
                // the UI thread behind the validation window, and confirmation is rechecked
                // afterwards through both the context flag and the client_confirmed variable that
                // BasePushPoller sets.
                Run.OnBackgroundThread(() =>
                {
                    PushPoller.WaitPollProcessEvent(20000);
                    if (ClientServiceContext.IsClientConfirmed || ClientServiceManager.CurrentItem.HasVariable("client_confirmed", "1"))
                    {
                        Log.Info("Ідентифіковано через Push, не потрібно іншого способу ідентифікації.");
                        return;
                    }

                    UIDispatcher.LoadFinTelVerificationPage();
                }, 2);
            }
            else
            {
                // No poll is running, but an earlier push answer may already have confirmed the
                // client and started requisite validation. In either case the switch to another
                // method is skipped.
                if (ClientServiceContext.IsClientConfirmed || RequisitesValidator.ValidationInProgress)
                {
                    Log.Info("Ідентифіковано через Push, не потрібно іншого способу ідентифікації (в процесі валідації після пуша).");
                    return;
                }

                UIDispatcher.LoadFinTelVerificationPage();
            }
        }

        protected override void ValidationComplete(ValidationParam parameters)
        {
            if (ClientService.Variables.ValueFor<string>("client_confirmed") == "1" &&
                parameters.RequestType == "ValidateAccount")
            {
                // The next page is computed from history, skipping this page's area, before that
                // area's entries are removed.
                Helpers.Router.RouterFactory
                        .GetRouter(ModuleContext.ClientServiceContext.PayMethod)
                        .LoadNextPage(UIDispatcher.GetLastPageHistoryWithSkipAreas(PageArea));
                UIDispatcher.RemovePageHistoryAreas(PageArea);
                UIDispatcher.CloseDialogWindow();
            }
        }
    }
}
