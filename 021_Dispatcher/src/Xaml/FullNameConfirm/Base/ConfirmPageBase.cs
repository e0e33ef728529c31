/*
 * Base page for the full-name confirmation area, holding the timeout and validation handling that
 * its subclasses share. A completed validation routes to the next page through the router for the
 * current pay method, unless the name is already confirmed and the request was the name check
 * itself. A failure either hands over to required-entry handling, registering EnterDateOfBirth as
 * the follow-up, or shows a stored validation message or a general error. EnterDateOfBirth goes
 * back a page and restarts the name check.
 */
using System;
using System.Windows;
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Controls.Buttons;
using Dispatcher.Helpers;
using Dispatcher.Helpers.Router;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Validation;
using Utilities.ExtensionHelpers;
using Utilities;
using Interfaces.ClientService;
using Interfaces.DB;
using Interfaces.DB.Enums;
using System.Linq;
using Garvifen.BusinessObjects.Enums;

namespace Dispatcher.Xaml.FullNameConfirm.Base
{
    /// <summary> Базовая страница для предпусковой идентификации клиента </summary>
    public class ConfirmPageBase : Page
    {
        #region Properties
        /// <summary>
        /// Resolved from DependencyManager on the first read of KioskData and reused afterwards.
        /// </summary>
        private IDBKioskData kioskData;
        /// <summary> Данные из БД кiоска </summary>
        protected IDBKioskData KioskData => kioskData ?? (kioskData = DependencyManager.Resolve<IDBKioskData>());

        /// <inheritdoc />
        public override string PageArea => "FullNameConfirm";

        /// <summary> Финализатор платежа </summary>
        private PaymentFinalizer PaymentFinalizer { get; }

        /// <summary> Возвращает признак имеется ли страницы обязательного ввода ФИО/даты рождения </summary>
        protected bool HasRequiredPages => Variables.HasVariable("verification_required") ||
                                           Variables.HasVariable("date_of_birth_enter_required") ||
                                           Variables.HasVariable("date_of_birth_recipient_enter_required") ||
                                           Variables.HasVariable("payer_inn_enter_required");

        public ConfirmPageBase()
        {
            try
            {
                // A failure is logged rather than rethrown, so constructing the page still
                // succeeds.
                PaymentFinalizer = PaymentFinalizer.Instance;
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
            }
        }

        /// <summary> Прерываем процесс оплаты услуги и уходим на главную </summary>
        public override void TimerTimeout()
        {
            // If cash was paid and either a service has a PayId or payment is paused, the receipt
            // is completed and the final page loaded. Otherwise the default page loads.
            if (ModuleContext.ClientServiceManager.PaidCash > 0m)
            {
                if (ModuleContext.ClientServiceManager.ClientServices.Any(r => r.PayId != 0) || ClientServiceContext.IsPaymentPaused)
                {
                    PaymentFinalizer.CompleteReceiveAndLoadFinalPage(true);
                    return;
                }
            }

            UIDispatcher.LoadDefaultPage();
        }
        #endregion

        /// <inheritdoc />
        protected override void ValidationComplete(ValidationParam parameters)
        {
            ValidationCompleteInternal(parameters);
        }
        
        protected virtual void ValidationCompleteInternal(ValidationParam parameters)
        {
            // When the name is already confirmed and this completion comes from the name-check
            // request, nothing is done here.
            if (ClientService.Variables.ValueFor<string>("full_name_comfirmed", default) == "1" && parameters.RequestType == "validate_client_full_name") { return; }
            // The next page is chosen relative to the last history entry outside this area.
            // Verification areas are then dropped from history so back navigation skips them.
            RouterFactory.GetRouter(ModuleContext.ClientServiceContext.PayMethod).LoadNextPage(UIDispatcher.GetLastPageHistoryWithSkipAreas(PageArea));
            UIDispatcher.RemovePageHistoryAreas(Areas.VerificationsAreas);
        }

        /// <inheritdoc />
        protected override void ValidationFailed(ValidationParam parameters)
        {
            if (HasRequiredPages)
            {
                // Stored as a global action so EnterDateOfBirth can be run after date-of-birth
                // entry; base failure handling then proceeds.
                GlobalVariables.SetValue("AfterDateOfBirthEnterAction", (Action)EnterDateOfBirth);
                base.ValidationFailed(parameters);
                return;
            }

            ValidationFailedInternal(parameters);
        }
        /// <summary> Действия при ошибке валидации </summary>
        protected virtual void ValidationFailedInternal(ValidationParam parameters)
        {
            // A handled error code wins. Otherwise a non-null validate_message is popped, so it is
            // removed once shown, and displayed large for 30.
            if (UIDispatcher.HandleValidationErrorCode()) { return; }

            if (ClientServiceManager.CurrentItem.HasNotNullVariable("validate_message"))
            {
                UIDispatcher.ShowInfoMessageBoxWithTryTranslate(ClientServiceManager.CurrentItem.Variables.PopValueFor<string>("validate_message"), 30, isLarge: true);
                return;
            }

            // Message 2608 is shown only when validate_message is empty or missing.
            if (string.IsNullOrEmpty(ClientServiceManager.CurrentItem.Variables.ValueFor<string>("validate_message")))
            {
                // Общая ошибка валидации
                UIDispatcher.ShowInfoMessageBox(2608, 30, true, false, null, true, null, null);
            }
        }

        protected virtual void EnterDateOfBirth()
        {
            // Returns to the previous page without writing history, then starts the name check,
            // whose request type ValidationCompleteInternal checks.
            UIDispatcher.ShowValidationWindow();
            Logger.Info($"Клієнт ввів дату народження ({UserVariables["date_of_birth"]}).");
            UIDispatcher.GoToPreviousPage(writeHistory: false);

            RequisitesValidator.BeginValidate(new ValidationParam("validate_client_full_name") { DoNotCloseValidationScreen = true });
        }
    }
}
