/*
 * Backs a page in the family-balance flow. Back clears the last service validation and returns to
 * the previous page. Next either goes straight on to the summary or payment-receive page, or first
 * starts a verification round. Starting verification leaves a one-shot global flag that
 * ValidationComplete consumes to continue forward without a second Next press. Dialog accept and
 * OK lead to the same summary-or-payment page.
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
    /// Interaction logic for FamilnyjBalanceValidationInfo.xaml
    /// </summary>
    public partial class FamilnyiBalanceInfo
    {
        public FamilnyiBalanceInfo()
        {
            InitializeComponent();
        }

        private void BackClick(object sender, RoutedEventArgs e)
        {
            // The validation is cleared before navigating, so the previous page is reached with no
            // last service validation left set.
            ClientServiceContext.ClearLastServiceValidation();
            UIDispatcher.GoToPreviousPage();
        }

        private void NextClick(object sender, RoutedEventArgs e)
        {
            // Verification runs only when both hold: the page-level "verification_required"
            // variable exists and the client service manager reports it can be verified. If either
            // is false, the user goes straight on.
            if (Variables.HasVariable("verification_required") && ClientServiceManager.CanBeVerified)
            {
                // The action is handed to the command rather than run here. It marks the
                // requirement as used and removes it, so a later Next takes the direct branch. It
                // also sets the global flag that ValidationComplete checks.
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
        /// This is the single forward route, shared by NextClick and the post-verification path in
        /// ValidationComplete.
        /// </summary>
        private void NextClickInternal()
        {
            UIDispatcher.LoadSummaryOrReceivePaymentPage();
        }
        protected override void DialogAccept(object sender) { UIDispatcher.LoadSummaryOrReceivePaymentPage(); }

        protected override void DialogOK(object sender) { UIDispatcher.LoadSummaryOrReceivePaymentPage(); }

        protected override void ValidationComplete(ValidationParam parameters)
        {
            // The base handling runs before this page decides whether to navigate away.
            base.ValidationComplete(parameters);

            if (ClientServiceManager.GlobalVariables.HasVariableName("SkipFamilnyjAfterVerification"))
            {
                // The flag is removed before navigating, which makes it one-shot. A later
                // ValidationComplete without a fresh verification round does not advance again.
                ClientServiceManager.GlobalVariables.RemoveVariable("SkipFamilnyjAfterVerification");
                NextClickInternal();
            }
        }
    }
}
