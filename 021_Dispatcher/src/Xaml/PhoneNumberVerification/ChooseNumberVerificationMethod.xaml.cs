/*
 * Shows the verification-method choice page with a ChooseNumberVerificationMethodViewModel from
 * VariableCachedData as its DataContext, and reacts to validation results. On failure it may first
 * load the phone number entry page when a force flag is set, then shows the stored validation
 * message or message 2608. On completion it moves on only after a confirmed ValidateAccount,
 * skipping verification pages in history.
 */
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Controls.Base;
using Dispatcher.Helpers;
using Dispatcher.Helpers.Router;
using Dispatcher.Xaml.PhoneNumberVerification.Base;
using Dispatcher.Xaml.PhoneNumberVerification.Models;
using Garvifen.BusinessObjects.Validation;
using System.Collections.Generic;
using System.Printing;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using Garvifen.BusinessObjects;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Xaml.PhoneNumberVerification
{
    /// <summary>
    /// Interaction logic for ChooseNumberVerificationMethod.xaml
    /// </summary>
    public partial class ChooseNumberVerificationMethod
    {
        #region Properties

        public override string PageArea => "PhoneNumberVerification";
        
        #endregion

        public ChooseNumberVerificationMethod()
        {
            InitializeComponent();
            var viewModel = VariableCachedData.ModelFor<ChooseNumberVerificationMethodViewModel>();
            DataContext = viewModel;
        }
        #region Validation

        protected override void ValidationFailed(ValidationParam parameters)
        {
            // The page load does not return, so the message checks below still run; the flag and
            // nfc_card_value are removed after the load call.
            if (ClientServiceManager.CurrentItem.HasNotNullVariable(VariableKeys.ForceEnterFt))
            {
                UIDispatcher.LoadFinTelNumberEnterPage(null);
                Variables.Remove(VariableKeys.ForceEnterFt);
                Variables.Remove("nfc_card_value");
            }

            if (ClientServiceManager.CurrentItem.HasNotNullVariable(VariableKeys.ValidateMessage))
            {
                // PopValueFor removes the message as it reads it, so it is shown once.
                UIDispatcher.ShowInfoMessageBoxWithTryTranslate(ClientServiceManager.CurrentItem.Variables.PopValueFor<string>(VariableKeys.ValidateMessage));
                return;
            }

            if (string.IsNullOrEmpty(ClientServiceManager.CurrentItem.Variables.ValueFor<string>(VariableKeys.ValidateMessage)))
            {
                UIDispatcher.ShowInfoMessageBox(2608);
                return;
            }
            base.ValidationFailed(parameters);
        }

        protected override void ValidationCompleteInternal(ValidationParam parameters)
        {
            // Any other request type completes without navigation.
            if (ClientService.Variables.ValueFor<string>(VariableKeys.ClientConfirmed) == "1" && parameters.RequestType == "ValidateAccount")
            {
                RouterFactory.GetRouter(Context.ModuleContext.ClientServiceContext.PayMethod).LoadNextPage
                    (UIDispatcher.GetLastPageHistoryWithSkipAreas(PageArea));
                UIDispatcher.RemovePageHistoryAreas(Controls.Areas.VerificationsAreas);
            }
        }

        protected override void ValidationError(ValidationParam parameters)
        {
            UIDispatcher.ShowInfoMessageBox(2608);
        }

        #endregion
    }
}
