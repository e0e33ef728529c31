/*
 * Code-behind for a family validation info page. Back clears the last service validation and steps
 * to the previous page. Next either continues to the summary or payment-receive page, or, when
 * verification is required and possible, shows a message and loads the start-verification page.
 * That path leaves a global "SkipFamilnyjAfterVerification" flag. When a later ValidationComplete
 * sees the flag, it clears it and continues forward automatically. Dialog accept and OK go to the
 * same summary-or-payment page.
 */
using System;
using System.Windows;
using Dispatcher.Controls;
using Dispatcher.Commands;
using Dispatcher.Context;
using static Dispatcher.Context.ModuleContext;
using Garvifen.BusinessObjects;
using Utilities.ExtensionHelpers;
using Dispatcher.Helpers;
using Garvifen.BusinessObjects.Validation;


namespace Dispatcher.Xaml.MultiplyServices
{
    /// <summary>
    /// Interaction logic for FamilnyjValidationInfo.xaml
    /// </summary>
    public partial class FamilnyjValidationInfo
    {
        public FamilnyjValidationInfo()
        {
            InitializeComponent();
        }

        private void BackClick(object sender, RoutedEventArgs e)
        {
            // Clearing happens first, so no stale last-service validation is carried back to the
            // previous page.
            ClientServiceContext.ClearLastServiceValidation();
            UIDispatcher.GoToPreviousPage();
        }

        private void NextClick(object sender, RoutedEventArgs e)
        {
            // The "verification_required" variable alone is not enough; the manager must also
            // report CanBeVerified. Otherwise the direct forward path is used.
            if (Variables.HasVariable("verification_required") && ClientServiceManager.CanBeVerified)
            {
                // The command receives this action rather than running it here. It records that
                // verification was used and drops the requirement, so a repeated Next goes
                // straight on. It also raises the global flag read by ValidationComplete.
                Action afterMessage = () =>
                                          {
                                              Variables["verification_required_used"] = "1";
                                              Variables.Remove("verification_required");
                                              ClientServiceManager.GlobalVariables.SetValue("SkipFamilnyjAfterVerification", "1");
                                          };
                WindowCommands.ShowMessageBoxAndLoadStartVerificationPage.Execute(afterMessage);
            }
            else
            {
                NextClickInternal();
            }
        }
        /// <summary>
        /// This is the common forward step used by NextClick and by ValidationComplete after
        /// verification.
        /// </summary>
        private void NextClickInternal()
        {
            UIDispatcher.LoadSummaryOrReceivePaymentPage();
        }
        protected override void DialogAccept(object sender) { UIDispatcher.LoadSummaryOrReceivePaymentPage(); }

        protected override void DialogOK(object sender) { UIDispatcher.LoadSummaryOrReceivePaymentPage(); }



        protected override void ValidationComplete(ValidationParam parameters)
        {
            // The base class processes the result first; only afterwards may this page move on.
            base.ValidationComplete(parameters);

            if (ClientServiceManager.GlobalVariables.HasVariableName("SkipFamilnyjAfterVerification"))
            {
                // The flag is removed before moving on, so it triggers at most one automatic
                // advance per verification round.
                ClientServiceManager.GlobalVariables.RemoveVariable("SkipFamilnyjAfterVerification");
                NextClickInternal();
            }
        }
    }
}
