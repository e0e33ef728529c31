/*
 * Phone-number step of the QR payout flow. Next is enabled only when the phone input is complete
 * and the processing agreement is accepted. Executing it gathers the summed amounts, pay method,
 * service and properties into an NCP validation request and fixes the payout id. The callback
 * passed to the validation then loads the cash-out amount page on the UI thread.
 */
namespace Dispatcher.Xaml.Cashout.QrCashout
{
    using System;
    using System.Linq;
    using System.Windows.Input;
    using PaymentModules;
    using Garvifen.BusinessObjects.NonCashPayments;

    using Controls;
    using Controls.Commands;
    using Context;
    using Helpers;
    using Dispatcher.Commands;
    using NCP.ViewModels;

    /// <summary>
    /// Interaction logic for MobilePhoneEnter.xaml
    /// </summary>
    public partial class MobilePhoneEnter
    {
        #region Private fields

        private ICommand _nextCommand;

        #endregion

        #region Constructor, initializations, event handlers

        public MobilePhoneEnter()
        {
            InitializeComponent();
            // The phone input takes the service's "Phone" settings, as the mobile page's does: without a Mask it is never complete.
            Phone.Mask = ServiceDictionary.GetValue<string>(ClientServiceContext.CurrentServiceID, "Phone", "Mask");
            Phone.Codes = ServiceDictionary.GetValue<string>(ClientServiceContext.CurrentServiceID, "Phone", "Codes");
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }

        #endregion

        #region Public properties

        #region Commands

        public ICommand NextCommand
        {
            // Created on first access; CanExecuteNext ties the button to both the phone input and
            // the agreement.
            get { return _nextCommand ?? (_nextCommand = new RelayCommand(ExecuteNext, CanExecuteNext)); }
        }

        #endregion

        #endregion

        #region Private methods

        private bool CanExecuteNext(object o)
        {
            return Phone.IsComplete && ProcessingAgreement.IsAgreed;
        }

        private void ExecuteNext(object o)
        {
            // This one pay id serves as the request's PayId and, when none exists yet, as the
            // payout id.
            var payId = ClientService.GetPayId();

            var args = new InValidateNcpArgs()
            {
                PayAmount = ClientServiceManager.ClientServices.Sum(x => x.UserMoneyInput ?? 0),
                CommAmount = ClientServiceManager.ClientServices.Sum(x => ((Interfaces.ClientService.IClientService)x).CommissionByPaySum),
                PayMethodId = ClientServiceContext.PayMethod,
                ServiceId = ClientService.ServiceId,
                PayId = payId,
                Props = ClientService.Properties.ToDictionary(pair => pair.Key, pair => pair.Value)
            };

            // The payout id is only assigned while it is 0, so a second press of Next keeps the id
            // set by the first, and PayId gets the same value.
            if (ModuleContext.ClientServiceManager.CurrentItem.PayoutId == 0)
            {
                ModuleContext.ClientServiceManager.CurrentItem.PayId =
                    ModuleContext.ClientServiceManager.CurrentItem.PayoutId = payId;
            }
            args.PayoutId = ModuleContext.ClientServiceManager.CurrentItem.PayoutId;

            NcpBase.ValidateNcp(args, () =>
            {
                // The validation callback is marshalled to the UI thread because it loads a page.
                Utilities.Run.OnUiThread(null, delegate
                {
                    UIDispatcher.LoadEnterCashOutAmountPage(obj => { WindowCommands.PaymentMethodLoadNextPage.Execute(obj); });
                });
            });
        }

        #endregion
    }
}
