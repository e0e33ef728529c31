/*
 * Phone-number identification entry page that decides what happens after a validation result
 * arrives. A successful validation for a client whose client_confirmed variable is "1" is handled
 * in order: full-name confirmation, then a pending ActionAfterClientIdentification, then the
 * do_not_validate_after_client_confirmed flag, and otherwise a ValidateAccount request through
 * ValidateService. Any other result closes the validation window and passes to the base handler.
 */
using System;
using System.Windows;
using Interfaces.DB;
using Dispatcher.Controls.Containers;
using Dispatcher.Helpers;
using Interfaces.ClientService;
using Utilities.ExtensionHelpers;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.NonCashPayments;
using Garvifen.BusinessObjects.Validation;

namespace Dispatcher.Xaml.PhoneNumberVerification.Base
{
    public class ClientIdentificationEnterPage : ClientIdentificationPage
    {
        public override string PageArea => "PhoneNumberVerification";

        static ClientIdentificationEnterPage()
        {
            // Makes WPF look up the default style keyed by this type instead of the base page
            // type.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ClientIdentificationEnterPage), new FrameworkPropertyMetadata(typeof(ClientIdentificationEnterPage)));
        }

        public ClientIdentificationEnterPage()
        { }

        public override void ValidationFinished(ValidationResult result)
        {
            // ValidateAccount results answer ValidateService's own request. They return here
            // without closing the validation window or reaching the base handler.
            if (result.Parameters.RequestType == "ValidateAccount")
            {
                return;
            }
            if (result.Status == ValidationStatus.Success)
            {
                //отримуємо признак валідації телефону
                if (ClientService.Variables.ValueFor<string>("client_confirmed") == "1")
                {
                    //для оптимізації запитів при даній ознаці не робимо валідацію сервісу.
                    var doNotValidateAfterClientConfirmed = ClientService.Variables.HasVariableName("do_not_validate_after_client_confirmed");
                    Logger.Info($"Клієнт пройшов ідентифікацію фінаносовго номеру телефону, {(doNotValidateAfterClientConfirmed ? "не йдемо на валідацію по ознаці DoNotValidateAfterClientConfirmed." : "йдeмо на валідацію сервісу...")}");
                    ClientServiceManager.GlobalVariables.RemoveVariable("InProcessIdentificationForChangeService");
                    ClientServiceManager.FillClientConfirmation();
                    if (UIDispatcher.CheckIfYouNeedConfirmFullName())
                        return;

                    //По змінній обробляємо дію яка має бути безпосереднм продовжженням підтвердження телефону.
                    var actionAfterClientIdentification = ClientServiceManager.GlobalVariables.PopValueFor<Action>("ActionAfterClientIdentification");
                    if (actionAfterClientIdentification != null)
                    {
                        actionAfterClientIdentification();
                        return;
                    }
                    if (doNotValidateAfterClientConfirmed)
                        return;

                    ValidateService();
                    return;
                }
            }
            CloseValidationWindow(result);
            base.ValidationFinished(result);
        }

        protected void ValidateService()
        {
            // DoNotCloseValidationScreen keeps the validation window open across this second
            // request, whose result the early return above skips.
            RequisitesValidator.ValidateServices(null, new ValidationParam()
            {
                CurrentLanguage = LanguageContext.Culture.Name,
                RequestType = "ValidateAccount",
                DoNotCloseValidationScreen = true
            });
        }
    }
}
