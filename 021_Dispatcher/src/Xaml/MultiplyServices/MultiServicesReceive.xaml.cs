/*
 * Code-behind for the cash-receive page of a multi-service payment. Three bindable flags drive the
 * Back, Main menu and Pay buttons, each raising a change notification. A "only one bill for
 * change" rule, computed by CheckChangeServiceBill, makes the page close payments on its own. When
 * the rule applies, OnPageLoaded marks the page as waiting and shows the validation window. It
 * then either completes at once, if a bill already reached the stacker, or starts a doubled
 * timeout. OnPaymentAllowed then finishes the receive on a background thread. PaymentProhibited
 * and unloading undo the waiting state.
 */
using System.Windows;
using Dispatcher.Context;
using Dispatcher.Helpers;
using Network.ServiceClients.Model;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Statistic;
using Utilities;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Xaml.MultiplyServices
{
    /// <summary>
    /// Interaction logic for MultiplyServicesReceive.xaml
    /// </summary>
    public partial class MultiServicesReceive
    {
        private bool _backBtnEnabled;

        private bool _mainMenuBtnEnabled;

        private bool _payBtnEnabled;

        public bool BackBtnEnabled
        {
            get { return _backBtnEnabled; }
            set
            {
                _backBtnEnabled = value;
                NotifyPropertyChanged("BackBtnEnabled");
            }
        }

        public bool MainMenuBtnEnabled
        {
            get { return _mainMenuBtnEnabled; }
            set
            {
                _mainMenuBtnEnabled = value;
                NotifyPropertyChanged("MainMenuBtnEnabled");
            }
        }

        public bool PayBtnEnabled
        {
            get { return _payBtnEnabled; }
            set
            {
                _payBtnEnabled = value;
                NotifyPropertyChanged("PayBtnEnabled");
            }
        }


        private readonly PersonalAreaSession _personalAreaSession;
        private bool? _onlyOneBillForChange;
        /// <summary>
        /// The kiosk property is read on first access and cached in the nullable field; only the
        /// exact string "1" counts as true.
        /// </summary>
        private bool OnlyOneBillForChange
        {
            get { return (_onlyOneBillForChange ?? (_onlyOneBillForChange = _kioskData.GetKioskProperty(Interfaces.DB.Enums.KioskPropertyKeys.OnlyOneBillForChange)=="1")).Value; }
        }
        private Interfaces.DB.IDBKioskData _kioskData = DependencyManager.Resolve<Interfaces.DB.IDBKioskData>();
        public MultiServicesReceive()
        {
            InitializeComponent();
            _personalAreaSession = DependencyManager.Resolve<PersonalAreaSession>();

            // Any failure while evaluating the rule during construction is swallowed, leaving
            // InWaitClosePayments at its prior value. OnPageLoaded evaluates the rule again
            // anyway.
            try
            {
                InWaitClosePayments = CheckChangeServiceBill();
            }
            catch
            {

            }
        }

        private void BackClick(object sender, RoutedEventArgs e)
        {
            // Back is ignored while a bill is being accepted.
            if (InBillAcceptance)
            {
                return;
            }


            // With a personal-area client, Back goes to the previous page; without one, it leaves
            // through ReturnFromPaymentPage.
            if (_personalAreaSession.Client != null)
            {
                UIDispatcher.GoToPreviousPage();
            }
            else
            {
                UIDispatcher.ReturnFromPaymentPage();
            }
        }

        protected override void OnPageLoaded()
        {
            if (CheckChangeServiceBill())
            {
                Logger.Info("Платежі будуть закриті по умові OnlyOneBillForChange...");
                InWaitClosePayments = true;
                UIDispatcher.ShowValidationWindow();

                // If the validator already reports the bill as accepted to the stacker, no further
                // payment event may come, so completion is triggered directly.
                if (ModuleContext.PaymentsReceiver.Validator.CurrentState == Interfaces.CashValidator.Enums.ValidatorState.AcceptedToStacker)
                {
                    Logger.Info("Купюра вже вкладена закриваємо платежі...");
                    OnPaymentAllowed();
                }
                else
                {
                    // Otherwise the page waits twice the normal timeout for the bill.
                    UIDispatcher.StartTimer(Timeout * 2);
                }
            }

            base.OnPageLoaded();
        }

        protected override void OnPaymentAllowed()
        {
            // While identification for a change service is in progress, payment events are ignored
            // entirely.
            if (ClientServiceManager.GlobalVariables.HasVariable<Variable>("InProcessIdentificationForChangeService"))
            {
                return;
            }

            // IsPayClicked guards against a second completion. The first event that finds the page
            // waiting, or the rule true, sets it and hands the finish to a background thread.
            if (!IsPayClicked && (InWaitClosePayments || CheckChangeServiceBill()))
            {
                IsPayClicked = true;
                Run.OnBackgroundThread(() =>
                {
                    UIDispatcher.ShowValidationWindow();

                    Logger.Info("Переходимо на сторінку чека, по умові OnlyOneBillForChange.");
                    CompleteReceiveAndLoadFinalPage(false);

                });
                return;
            }

            // Outside the change rule, the event toggles Pay: after a click, Pay is disabled and
            // the click flag reset; otherwise Pay is enabled.
            if (IsPayClicked)
            {
                PayBtnEnabled = false;
                IsPayClicked = false;
            }
            else
            {
                PayBtnEnabled = true;
            }


        }

        protected override void UpdateButtonsState(bool value)
        {
            MainMenuBtnEnabled = value;
            // Back needs both the general enable and EnabledBackButton. Pay is only ever forced
            // off here, never turned on.
            BackBtnEnabled = value && EnabledBackButton;

            if (!value)
            {
                PayBtnEnabled = value;
            }
        }

        protected override void PaymentProhibited()
        {
            PayBtnEnabled = false;
            // The dialog is closed only when the page was waiting to close payments.
            if (InWaitClosePayments)
            {
                UIDispatcher.CloseDialogWindow();
            }

        }

        protected override void OnPageUnloaded()
        {
            // Errors while stopping and releasing the animation are ignored, so the waiting state
            // is still reset and the base unload still runs.
            try
            {
                gif.IsPlayed = false;
                gif.StaticImageSource = null;
                gif.Source = null;
            }
            catch
            {

            }

            InWaitClosePayments = false;

            base.OnPageUnloaded();
        }

        private bool CheckChangeServiceBill()
        {
            bool res = false;
            var service = ClientServiceManager?.LastItem;
            if (service != null && !ClientServiceManager.GlobalVariables.HasVariable<Variable>("InProcessIdentificationForChangeService"))
            {
                // True when the last service carries OnlyOneBillForChange="1", or when it is a
                // delivery, the kiosk rule is on and TotalCashSum exceeds PayMin. For example, 50
                // against a minimum of 20 gives true, while 20 against 20 gives false.
                res = service.HasVariable("OnlyOneBillForChange", "1") ||
                      (service.IsDelivery && OnlyOneBillForChange && ClientService.TotalCashSum > ClientService.PayMin);

            }

            return res;
        }
    }
}
