using Dispatcher.Controls.Inputs;
using Dispatcher.Helpers;
using Interfaces.DB.Enums;
using System;
using System.Windows;
using Utilities;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Xaml.FullNameConfirm.Base
{
    /// <summary> Базовая страница подтверждения ФИО (имена инпутов импортируются из наследника) </summary>
    public class ConfirmEnterPageBase : ConfirmPageBase
    {
        public ConfirmEnterPageBase() : base()
        {
        }

        /// <summary> Стоит на кіоску прапор для активації поля введення імені на клавішу пробіл? </summary>
        private static bool? _toggleFullNameInputOnSpace = null;
        /// <summary> Стоит на кіоску прапор для активації поля введення імені на клавішу пробіл? </summary>
        public bool ToggleFullNameInputOnSpace
        {
            get
            {
                if (_toggleFullNameInputOnSpace.HasValue) { return _toggleFullNameInputOnSpace.Value; }
                // Only the value 1 turns the toggle on; a missing or any other value gives false.
                _toggleFullNameInputOnSpace = KioskData.GetKioskProperty(KioskPropertyKeys.ToggleFullNameInputOnSpace).GetValueOrDefault<int>(0) == 1;
                return _toggleFullNameInputOnSpace.Value;
            }
        }

        /// <summary> Инициализация контроллов ФИО </summary>
        /// <param name="legacyInput"> Objective input </param>
        /// <param name="singleInput"> single input </param>
        protected void InitFullNameInput(TreepleGroupedInput legacyInput, ExtTextBox singleInput, Dispatcher.Controls.Keyboards.TextKeyboard keyboard, string lastName, string firstName, string middleName)
        {
            FullNameInputSwitcher.Init(this, legacyInput, singleInput, keyboard, lastName, firstName, middleName);
        }
        /// <summary> Возвращает набранное ФИО: [Фамилия, Имя, Отчество], если включен старый интерфейс иначе: [null, null, ФИО в одном инпуте] </summary>
        /// <returns> Массив ФИО </returns>
        protected string[] GetEnteredFullNameParts(TreepleGroupedInput legacyInput, ExtTextBox singleInput)
        {
            return FullNameInputSwitcher.GetParts(legacyInput, singleInput);
        }
        /// <summary> Возвращает ФИО из ввода </summary>
        /// <param name="legacyInput"> Objective input </param>
        /// <param name="singleInput"> Line input </param>
        protected string GetEnteredFullName(TreepleGroupedInput legacyInput, ExtTextBox singleInput)
        {
            return FullNameInputSwitcher.GetFullName(legacyInput, singleInput);
        }

        /// <summary>
        /// The mask caches are static, and null means "not read yet". An empty setting is cached as
        /// "" and returned as null, so it is read once, but a property that comes back null is read
        /// again on every access.
        /// </summary>
        private static string _firstNamePrcaessMask = null;
        /// <summary> Маска ввода имени (публичная версия) </summary>
        public string FirstNameProcessMask
        {
            get
            {
                if (_firstNamePrcaessMask != null) { return _firstNamePrcaessMask.ForceNullIfEmpty(); }
                _firstNamePrcaessMask = KioskData.GetKioskProperty(KioskPropertyKeys.FirstNameMask);
                return _firstNamePrcaessMask.ForceNullIfEmpty();
            }
        }
        private static string _firstNameCompleteMask = null;
        /// <summary> Маска сохранения имени (публичная версия)</summary>
        public string FirstNameCompleteMask
        {
            get
            {
                if (_firstNameCompleteMask != null) { return _firstNameCompleteMask.ForceNullIfEmpty(); }
                _firstNameCompleteMask = KioskData.GetKioskProperty(KioskPropertyKeys.FirstNameCompleteMask);
                return _firstNameCompleteMask.ForceNullIfEmpty();
            }
        }

        private static string _lastNamePrcaessMask = null;
        /// <summary> Маска ввода фамилии (публичная версия) </summary>
        public string LastNameProcessMask
        {
            get
            {
                if (_lastNamePrcaessMask != null) { return _lastNamePrcaessMask.ForceNullIfEmpty(); }
                _lastNamePrcaessMask = KioskData.GetKioskProperty(KioskPropertyKeys.LastNameMask);
                return _lastNamePrcaessMask.ForceNullIfEmpty();
            }
        }
        private static string _lastNameCompleteMask = null;
        /// <summary> Маска сохранения фамилии (публичная версия)</summary>
        public string LastNameCompleteMask
        {
            get
            {
                if (_lastNameCompleteMask != null) { return _lastNameCompleteMask.ForceNullIfEmpty(); }
                _lastNameCompleteMask = KioskData.GetKioskProperty(KioskPropertyKeys.LastNameCompleteMask);
                return _lastNameCompleteMask.ForceNullIfEmpty();
            }
        }

        private static string _middleNameProcessMask = null;
        /// <summary> Маска ввода отчества (публичная версия)</summary>
        public string MiddleNameProcessMask
        {
            get
            {
                if (_middleNameProcessMask != null) { return _middleNameProcessMask.ForceNullIfEmpty(); }
                _middleNameProcessMask = KioskData.GetKioskProperty(KioskPropertyKeys.MiddleNameMask);
                return _middleNameProcessMask.ForceNullIfEmpty();
            }
        }
        private static string _middleNameCompleteMask = null;
        /// <summary> Маска сохранения отчества (публичная версия)</summary>
        public string MiddleNameCompleteMask
        {
            get
            {
                if (_middleNameCompleteMask != null) { return _middleNameCompleteMask.ForceNullIfEmpty(); }
                _middleNameCompleteMask = KioskData.GetKioskProperty(KioskPropertyKeys.MiddleNameCompleteMask);
                return _middleNameCompleteMask.ForceNullIfEmpty();
            }
        }

        /// <summary> Действие после подтверждения ФИО (вызывается после кнопки "далее") </summary>
        public Action OnNext { get; set; }
        /// <summary> Действие после возврата с этой страницы (нажатие кнопки "назад") </summary>
        public Action OnBack { get; set; }

        /// <summary> Вызывается при окончании процесса валидации (с любыми результатами валидации) </summary>
        public override void ValidationFinished(Garvifen.BusinessObjects.Validation.ValidationResult result)
        {
            // Results of the service check started by ValidateService are ignored here, so they
            // never close the validation window or reroute from this page.
            if (result.Parameters.RequestType == "ValidateAccount") { return; }
            if (result.Status == Garvifen.BusinessObjects.Validation.ValidationStatus.NoError)
            {
                // The confirmed branch needs both a successful validation and the service variable
                // full_name_comfirmed equal to "1"; any other outcome falls through to the generic
                // handling below.
                if (ClientService.Variables.ValueFor<string>("full_name_comfirmed", default) == "1")
                {
                    bool dontValidateAfterClientConfirmed = ClientService.Variables.HasVariableName("do_not_validate_after_client_confirmed");
                    Logger.Info($@"Клієнт пройшов ідентифікацію ПІБ, {(dontValidateAfterClientConfirmed ? "не йдемо на валідацію по ознаці DoNotValidateAfterClientConfirmed." : "йдeмо на валідацію сервісу...")}");
                    // The identification flag is cleared and the client name filled before any
                    // page is loaded, so the following pages already see the confirmed name.
                    ClientServiceManager.GlobalVariables.RemoveVariable("InProcessIdentificationForChangeService");
                    ClientServiceManager.FillClientFullname(); 
                    
                    // Если есть у сервиса дополнительные требования, перехотим на страницу их ввода.
                    if (UIDispatcher.LoadPageFromValidationVariables(ClientService) || HasRequiredPages && LoadEnterPage()) { return; }
                    // Recipient name confirmation takes priority over the stored follow-up action
                    // and the service check.
                    if (UIDispatcher.CheckIfYouNeedConfirmRecipientFullName()) { return; }
                    // The action is popped, so it runs at most once; when one exists, the service
                    // check is skipped.
                    var action = ClientServiceManager.GlobalVariables.PopValueFor<Action>("ActionAfterClientIdentification");
                    if (action != null) { action(); return; }
                    // When do_not_validate_after_client_confirmed is set, nothing further starts,
                    // and the method still returns so the validation window stays open.
                    if (!dontValidateAfterClientConfirmed)
                    {
                        ValidateService();
                    }
                    return;
                }
            }
            // Pending input pages take priority; the validation window is closed and base handling
            // runs only when no such page was loaded.
            if (UIDispatcher.LoadPageFromValidationVariables(ClientService) || HasRequiredPages && LoadEnterPage()) { return; }
            CloseValidationWindow(result);
            base.ValidationFinished(result);
        }

        /// <summary> Валидация сервиса </summary>
        protected void ValidateService()
        {
            // The "ValidateAccount" request type is what makes ValidationFinished skip this
            // result.
            RequisitesValidator.ValidateServices(null, new Garvifen.BusinessObjects.Validation.ValidationParam
            {
                CurrentLanguage = LanguageContext.Culture.Name,
                RequestType = "ValidateAccount",
                DoNotCloseValidationScreen = true,
            });
        }
    }
}
