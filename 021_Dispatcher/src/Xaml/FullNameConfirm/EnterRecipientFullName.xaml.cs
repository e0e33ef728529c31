/*
 * Drives the page where the customer types the recipient's surname, first name and patronymic,
 * prefilled from the recipient_* user variables. Next stores the typed parts back into those
 * variables, then either runs the OnNext hook or starts the validate_recipient_full_name request
 * with the validation screen kept open. ValidationFinished ignores ValidateAccount results. When a
 * result is Ok and recipient_full_name_comfirmed is "1", it fills the client's full name and moves
 * on. It tries a page named by the validation variables first, then a required enter page, then a
 * stored follow-up action, and finally service validation. ValidationCompleteInternal sends the
 * customer to the next page chosen by the pay method's router.
 */
using Dispatcher.Controls;
using Dispatcher.Controls.Base;
using Dispatcher.Helpers;
using Dispatcher.Helpers.Router;
using Garvifen.BusinessObjects.Client;
using Garvifen.BusinessObjects.Validation;
using System;
using System.Linq;
using System.Windows;
using Utilities;
using Utilities.ExtensionHelpers;
using Dispatcher.Context;
using Dispatcher.Commands;

namespace Dispatcher.Xaml.FullNameConfirm
{
    public partial class EnterRecipientFullName
    {
        public EnterRecipientFullName()
        {
            InitializeComponent();
            InitFullNameInput(NameEnter, NameEnterSingle, KeyBoard,
                UserVariables["recipient_surname"].SafeString(),
                UserVariables["recipient_first_name"].SafeString(),
                UserVariables["recipient_patronymic"].SafeString());
        }

        public override void ValidationFinished(ValidationResult result)
        {
            // Account validation results belong to a different step, so this page leaves them
            // alone entirely.
            if (result.Parameters.RequestType == "ValidateAccount")
                return;

            if (result.Status == ValidationStatus.Ok
                && ClientService.Variables.ValueFor<string>("recipient_full_name_comfirmed") == "1")
            {
                // The skip flag is only checked for presence, not value, and only matters when
                // there is no follow-up action.
                bool hasskip = ClientService.Variables.HasVariableName("do_not_validate_after_client_confirmed");
                Logger.Info("Клієнт пройшов ідентифікацію ПІБ отримувача, " + (hasskip ? "не йдемо на валідацію по ознаці DoNotValidateAfterClientConfirmed." : "йдeмо на валідацію сервісу..."));
                ClientServiceManager.GlobalVariables.RemoveVariable("InProcessIdentificationForChangeService");
                ClientServiceManager.FillClientFullname();

                // The && binds tighter, so this reads as A || (HasRequiredPages &&
                // LoadEnterPage()); a page loaded either way ends the handling here.
                if (UIDispatcher.LoadPageFromValidationVariables(ClientService) || HasRequiredPages && LoadEnterPage()) return;

                // A follow-up action registered earlier takes priority over service validation.
                var action = ClientServiceManager.GlobalVariables.PopValueFor<Action>("ActionAfterClientIdentification");
                if (action != null)
                {
                    action();
                }
                else
                {
                    // Особлива поведінка ("якщо клієнт уже проходив цю процедуру, то ми треба її пропустити")
                    if (!hasskip)
                        ValidateService();
                }

                return;
            }

            // Failed or unconfirmed results get the same page-loading attempts before the
            // validation window is closed and the base handler runs.
            if (UIDispatcher.LoadPageFromValidationVariables(ClientService) || HasRequiredPages && LoadEnterPage()) return;
            CloseValidationWindow(result);
            base.ValidationFinished(result);
        }

        protected override void ValidationCompleteInternal(ValidationParam parameters)
        {
            // Особлива поведінка ("якщо клієнт уже проходив цю процедуру, то ми треба її пропустити")
            if (ClientService.Variables.ValueFor<string>("recipient_full_name_comfirmed") == "1" &&
                parameters.RequestType == "validate_recipient_full_name") return;

            // The next page is computed from history while skipping this page's area, and only
            // then are the verification areas dropped from history.
            RouterFactory.GetRouter(ModuleContext.ClientServiceContext.PayMethod).LoadNextPage(UIDispatcher.GetLastPageHistoryWithSkipAreas(PageArea));
            UIDispatcher.RemovePageHistoryAreas(Areas.VerificationsAreas);
        }

        private void OnNextClick(object sender, RoutedEventArgs e)
        {
            var enteredParts = GetEnteredFullNameParts(NameEnter, NameEnterSingle);
            // Each part is masked with '*' in the middle so the log never holds the full name in
            // clear.
            var hidedParts = enteredParts?.Select(x => x.HideMiddle('*')).ToArray();

            Logger.Info($"Клієнт ввів ПІБ палтника ({string.Join(" ", hidedParts)}).");

            UserVariables["recipient_fio"] = GetEnteredFullName(NameEnter, NameEnterSingle);
            // Indexes 0 to 2 assume the entered parts come back as surname, first name and
            // patronymic, in that order.
            UserVariables["recipient_surname"] = enteredParts[0];
            UserVariables["recipient_first_name"] = enteredParts[1];
            UserVariables["recipient_patronymic"] = enteredParts[2];

            // A set OnNext replaces the default validation request entirely.
            if (OnNext != null)
            {
                // Перевизначення поведінки на кнопку "Далі" (наприклад для заподнення ID Клиента і дати рождения)
                OnNext();
            }
            else
            {
                RequisitesValidator.BeginValidate(new ValidationParam("validate_recipient_full_name")
                { DoNotCloseValidationScreen = true });
            }
        }

        private void OnBackClick(object sender, RoutedEventArgs e)
        {
            Logger.Info("Клієнт натиснув назад.");
            // The OnBack hook runs before navigation, so it still sees this page as current.
            OnBack?.Invoke();
            WindowCommands.LoadPreviousPage.Execute(null);
        }

        /// <summary>
        /// Returns from the date-of-birth step and re-runs the same full-name validation with the
        /// validation window already shown.
        /// </summary>
        protected override void EnterDateOfBirth()
        {
            UIDispatcher.ShowValidationWindow();
            Logger.Info($"Клієнт ввів дату народження платника ({UserVariables["date_of_birth"]}).");
            UIDispatcher.GoToPreviousPage(null, false);
            RequisitesValidator.BeginValidate(new ValidationParam("validate_recipient_full_name")
            { DoNotCloseValidationScreen = true });
        }
    }
}
