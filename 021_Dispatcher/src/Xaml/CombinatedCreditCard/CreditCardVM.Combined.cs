using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Input;
using System.Windows.Threading;
using Dispatcher.Controls;
using Dispatcher.Controls.Commands;
using Dispatcher.Helpers;
using Dispatcher.Xaml.CreditCard;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Service;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Xaml.CombinatedCreditCard
{
    /// <summary>
    /// Комбінована сторінка введення реквізитів: номер картки (QR/NFC), номер IBAN (перемикач) і,
    /// якщо задано, блок телефону отримувача.
    /// </summary>
    public class CreditCardVM : CardNumberEnterVM
    {
        #region Параметри цільових сервісів

        /// <summary>Параметр сервісу: ID сервісу поповнення картки.</summary>
        public const string CreditCardServiceIdParam = "CreditCardServiceId";
        /// <summary>Параметр сервісу: ID сервісу переходу на реквізити IBAN.</summary>
        public const string IbanServiceIdParam = "IbanServiceId";
        /// <summary>Параметр сервісу: ID сервісу поповнення по телефону отримувача.</summary>
        public const string IbanTransferServiceIdParam = "IbanTransferServiceId";
        /// <summary>
        /// Параметр сервісу поповнення картки: пропускати сторінку введення, якщо картку вже зчитано.
        /// </summary>
        private const string SkipPageWhenReadingViaNfcParam = "SkipPageWhenReadingViaNFC";

        /// <summary>
        /// Used when the card service has no "EntryPage" parameter. Only the log message uses the
        /// resolved page.
        /// </summary>
        private const string CreditCardDefaultEntryPage = "CreditCard/CardNumberEnter";
        private const string IbanDefaultEntryPage = "BNK/UserEnter";

        #endregion

        #region Поля

        private Garvifen.BusinessObjects.Service.ServiceInfo _creditCardService;
        private Garvifen.BusinessObjects.Service.ServiceInfo _ibanService;
        private Garvifen.BusinessObjects.Service.ServiceInfo _ibanTansferService;
        private bool _isIbanMode;
        private bool _isIbanComplete;
        private bool _isPhoneComplete;

        /// <summary>Ключ змінної з номером телефону отримувача для сервісу поповнення по телефону.</summary>
        public const string ReceiverPhoneKey = "receiver_phone";

        /// <summary>Кількість цифр у тілі IBAN.</summary>
        private const int IbanDigitsCount = 27;
        /// <summary>
        /// The setter turns null into an empty string, so IbanDigits.Length can always be read.
        /// </summary>
        private string _ibanDigits = string.Empty;
        private ICommand _nextCommand;

        #endregion

        #region Конструктор

        /// <summary>
        /// Services are loaded in the constructor, so they are already set, or null, by the time
        /// Load runs.
        /// </summary>
        public CreditCardVM()
        {
            LoadServiceInfo();
        }

        /// <summary>
        /// Завантажує сервіси-цілі комбінованої сторінки за ID, заданими в параметрах поточного сервісу.
        /// </summary>
        protected void LoadServiceInfo()
        {
            // Any exception is logged and swallowed. Properties assigned before the failure keep
            // their values and the rest stay null, and Load decides what to do from which ones are
            // null.
            try
            {
                CreditCardService = Context.DBContext.ServiceManager.UniversalCreditCardService(
                    GetServiceIdParam(CreditCardServiceIdParam));
                IbanService = Context.DBContext.ServiceManager.UniversalIbanService(
                    GetServiceIdParam(IbanServiceIdParam));
                IbanTansferService = Context.DBContext.ServiceManager.IbanTransferService(
                    GetServiceIdParam(IbanTransferServiceIdParam));

                // This must run after CreditCardService is assigned, because it reads the
                // parameter from that service.
                ApplyNfcSkipSetting();
            }
            catch (Exception ex)
            {
                Logger.Error("Не вдалося завантажити інформацію про сервіси", ex);
            }
        }

        /// <summary>
        /// Застосовує параметр «SkipPageWhenReadingViaNFC» сервісу поповнення картки: пропуск сторінки картки
        /// та цієї сторінки, якщо значення зчитувача картки вже задано.
        /// </summary>
        private void ApplyNfcSkipSetting()
        {
            if (CreditCardService?.Service == null)
            {
                return;
            }

            // The parameter is read as a string first so that an absent parameter can be told
            // apart from an explicit false.
            var nfcSkip = ServiceDictionary.GetValue<string>(
                CreditCardService.Service.ServiceID, SkipPageWhenReadingViaNfcParam);
            // If the parameter is absent, _needSkipCardPage and NeedSkipThisPage keep the values
            // they already had.
            if (string.IsNullOrEmpty(nfcSkip))
            {
                return;
            }

            var skip = ServiceDictionary.GetValue<bool>(CreditCardService.Service.ServiceID, SkipPageWhenReadingViaNfcParam);
            _needSkipCardPage = skip;

            // The value counts as present only if it is a non-empty string. A value of any other
            // type makes the "as" cast give null.
            var hasCardReaderValue = !string.IsNullOrEmpty(UserVariables["card_reader_value"] as string);
            // This page is skipped only when the setting is true and a card has already been read.
            // With the setting true and no card, only the card page flag is set.
            NeedSkipThisPage = skip && hasCardReaderValue;
        }

        /// <inheritdoc/>
        public override void Load()
        {
            // The marker set by OpenService is removed on every load, whether it was there or not.
            // This keeps it from surviving a return to this page. The return value is not needed
            // here.
            CombinedPageAutoNext.Consume();

            // With neither target service there is nothing to show, so the page is skipped and the
            // customer is sent back.
            if (CreditCardService == null && IbanService == null)
            {
                Logger.Warn($"Сервіси поповнення картки ({CreditCardServiceIdParam}) та IBAN ({IbanServiceIdParam}) " +
                            $"не знайдені для сервісу {ClientServiceContext.CurrentServiceID}. Повернення назад.");
                NeedSkipThisPage = true;
                UIDispatcher.ReturnFromService();
                return;
            }

            // Exactly one service is present here, because the case with both null has already
            // returned.
            if (CreditCardService == null || IbanService == null)
            {
                // Задано лише один сервіс — єдиний спосіб оплати. Комбінована сторінка з порожньою вкладкою не потрібна:
                // перехід одразу на сторінку цього сервісу.
                bool hasCreditCardOnly = CreditCardService != null;
                ServiceInfo onlyService = hasCreditCardOnly ? CreditCardService : IbanService;
                string entryPage = GetEntryPage(onlyService,
                    hasCreditCardOnly ? CreditCardDefaultEntryPage : IbanDefaultEntryPage);

                Logger.Info($"Для сервісу {ClientServiceContext.CurrentServiceID} задано лише " +
                            $"{(hasCreditCardOnly ? "сервіс поповнення картки" : "сервіс IBAN")} ({onlyService.Service.ServiceID}). " +
                            $"Перехід на {entryPage}.");
                NeedSkipThisPage = true;
                // Invalid services are removed before loading a service page, in the same way as
                // in OpenService.
                Context.ModuleContext.ClientServiceContext.RemoveInvalidServices();
                UIDispatcher.LoadServicePage(onlyService.ID, false, true, null, true, true);
                return;
            }

            base.Load();
        }

        /// <summary>Сторінка введення реквізитів сервісу: параметр сервісу «EntryPage» або стандартна.</summary>
        private static string GetEntryPage(Garvifen.BusinessObjects.Service.ServiceInfo service, string defaultPage)
        {
            // A null service, or one without Service, falls back to defaultPage.
            var entryPage = service?.Service == null
                ? null
                : ServiceDictionary.GetValue<string>(service.Service.ServiceID, "EntryPage");
            return string.IsNullOrEmpty(entryPage) ? defaultPage : entryPage;
        }

        /// <summary>
        /// Читає ID сервісу з параметра поточного сервісу.
        /// </summary>
        private static int GetServiceIdParam(string paramName)
        {
            // A missing or non-numeric parameter gives 0. For example, "abc" becomes 0.
            return int.TryParse(ServiceDictionary.GetValue<string>(ClientServiceContext.CurrentServiceID, paramName), out int id) ? id : 0;
        }

        #endregion

        #region Властивості

        /// <summary>
        /// Режим вибору реквізиту для сплати: false ― номер картки (QR/NFC), true ― номер IBAN.
        /// </summary>
        public bool IsIbanMode
        {
            get { return _isIbanMode; }
            set
            {
                // Setting the same value does nothing, so no notifications or command requery are
                // raised.
                if (_isIbanMode == value)
                {
                    return;
                }

                _isIbanMode = value;
                NotifyPropertyChanged("IsIbanMode");
                // IsCardMode is derived from IsIbanMode, so it has to be notified as well.
                NotifyPropertyChanged("IsCardMode");
                // CanExecuteNextCombined depends on the mode, so bound commands must re-evaluate.
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Ввімкнено режим вибору номера картки.
        /// </summary>
        public bool IsCardMode
        {
            get { return !IsIbanMode; }
        }

        /// <summary>
        /// Чи задано сервіс поповнення по телефону отримувача (для комбінованої сторінки).
        /// </summary>
        public bool HasPhoneTransfer
        {
            get { return IbanTansferService != null; }
        }

        /// <summary>
        /// Значення параметра вказаного елемента введення сервісу (<paramref name="service"/>, або поточного сервісу,
        /// якщо <paramref name="service"/> не заданий).
        /// </summary>
        /// <param name="service">Сервіс, до якого належить контрол (можна не задавати — тоді береться поточний сервіс).</param>
        /// <param name="controlName">Назва контролу.</param>
        /// <param name="propertyName">Назва параметру.</param>
        /// <returns>Значення параметра або <c>null</c>, якщо не задано.</returns>
        public string GetInputSetting(ServiceInfo service, string controlName, string propertyName)
        {
            // A null service, or one without Service, makes the lookup use the current service.
            var serviceId = service?.Service == null ? ClientServiceContext.CurrentServiceID : service.Service.ServiceID;
            var value = ServiceDictionary.GetValue<string>(serviceId, controlName, propertyName);
            // An empty value is returned as null, so callers only need to check for null.
            return string.IsNullOrEmpty(value) ? null : value;
        }

        /// <summary>
        /// Під час введення реквізитів задано достатню кількість цифр IBAN для переходу.
        /// </summary>
        public bool IsIbanComplete
        {
            get { return _isIbanComplete; }
            set
            {
                // There is no equality check. Every assignment notifies and requeries the
                // commands.
                _isIbanComplete = value;
                NotifyPropertyChanged("IsIbanComplete");
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Введені цифри IBAN без префіксу «UA».
        /// </summary>
        public string IbanDigits
        {
            get { return _ibanDigits; }
            set
            {
                _ibanDigits = value ?? string.Empty;
                NotifyPropertyChanged("IbanDigits");
            }
        }

        /// <summary>
        /// Сервіс поповнення картки ("CreditCardServiceId"), до якого виконується перехід.
        /// </summary>
        public ServiceInfo CreditCardService
        {
            get { return _creditCardService; }
            set
            {
                _creditCardService = value;
                NotifyPropertyChanged("CreditCardService");
            }
        }

        /// <summary>
        /// Сервіс переходу на реквізити IBAN ("IbanServiceId"), до якого виконується перехід.
        /// </summary>
        public ServiceInfo IbanService
        {
            get { return _ibanService; }
            set
            {
                _ibanService = value;
                NotifyPropertyChanged("IbanService");
            }
        }

        /// <summary>
        /// Сервіс поповнення по телефону отримувача ("IbanTransferServiceId"), до якого виконується перехід.
        /// </summary>
        public ServiceInfo IbanTansferService
        {
            get { return _ibanTansferService; }
            set
            {
                _ibanTansferService = value;
                NotifyPropertyChanged("IbanTansferService");
            }
        }

        /// <summary>
        /// Під час введення телефону отримувача задано достатню кількість цифр для переходу.
        /// </summary>
        public bool IsPhoneComplete
        {
            get { return _isPhoneComplete; }
            set
            {
                _isPhoneComplete = value;
                NotifyPropertyChanged("IsPhoneComplete");
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <inheritdoc/>
        public override ICommand NextCommand
        {
            // The command is created once. Its CanExecute runs again on each
            // InvalidateRequerySuggested raised by the mode and completeness setters.
            get { return _nextCommand ?? (_nextCommand = new RelayCommand(ExecuteNextCombined, CanExecuteNextCombined)); }
        }

        #endregion

        #region Методи

        private bool CanExecuteNextCombined(object o)
        {
            // Agreement is required in both modes.
            if (!IsAgreed)
            {
                return false;
            }

            if (!IsIbanMode)
            {
                return IsComplete;
            }

            // In IBAN mode either a complete IBAN is enough, or a complete phone number if a phone
            // transfer service is set.
            return IsIbanComplete || (HasPhoneTransfer && IsPhoneComplete);
        }

        private void ExecuteNextCombined(object o)
        {
            if (!IsIbanMode)
            {
                // Режим картки — переходимо на поповнення картки разом зі змінними зчитувача картки.
                OpenService(CreditCardService, "acc_number", Text, GetCardReaderVariables());
                return;
            }

            // A complete IBAN wins over a complete phone number when both are set.
            if (IsIbanComplete)
            {
                var iban = "UA" + IbanDigits;
                // The checksum is checked only at exactly 27 digits, which gives a 29-character
                // string with the "UA" prefix.
                if (IbanDigits.Length == IbanDigitsCount && !global::Utilities.AccountsValidator.ValidateBankAccount(iban))
                {
                    Logger.Warn($"IBAN {iban} не пройшов перевірку.");
                    // The customer stays on this page after the message.
                    UIDispatcher.ShowInfoMessageBox(2411, 7, true, false, null, true, null, null);
                    return;
                }

                // Переходимо на "IbanService"
                OpenService(IbanService, "iban", iban);
                return;
            }

            // The phone number comes from UserVariables, not from this view model. A missing
            // variable passes null.
            if (HasPhoneTransfer && IsPhoneComplete)
            {
                // Переходимо на "IbanTansferService"
                OpenService(IbanTansferService, ReceiverPhoneKey,
                    UserVariables[ReceiverPhoneKey]?.ToString());
            }
        }

        /// <summary>
        /// Якщо вибрано режим IBAN, а картку було зчитано, перемикаємось на вкладку з номером картки.
        /// Решта обробки виконується базовим кодом <see cref="CardNumberEnterVM.CardReaderOnCardInserted"/>.
        /// </summary>
        protected override void CardReaderOnCardInserted(object sender, Interfaces.CommandResult<Interfaces.CardData> e)
        {
            if (IsIbanMode)
            {
                Logger.Info("Зчитано картку по NFC — перехід на вкладку з номером картки.");
                // Changing IsIbanMode raises binding notifications and a command requery, so the
                // change is made through the UI thread.
                global::Utilities.Run.OnUiThread(null, () => IsIbanMode = false, System.Windows.Threading.DispatcherPriority.Normal);
            }

            base.CardReaderOnCardInserted(sender, e);
        }

        /// <summary>
        /// Значення змінних зчитувача картки, наявних у поточній сесії.
        /// </summary>
        private Dictionary<string, string> GetCardReaderVariables()
        {
            var variables = new Dictionary<string, string>();
            // Only variables that exist and have a value are copied. They are formatted with the
            // invariant culture so the text does not depend on the kiosk locale.
            foreach (var name in ValidationDataKey.CardReaderVariables)
            {
                if (ClientService.TryGetVariable(name, out var v) && v.HasValue)
                {
                    variables[name] = Convert.ToString(v.Value, CultureInfo.InvariantCulture);
                }
            }
            return variables;
        }

        /// <summary>
        /// Перехід на сервіс <paramref name="service"/> з передачею реквізиту <paramref name="value"/>
        /// у змінну процесингу <paramref name="variableName"/>.
        /// </summary>
        /// <param name="service">Цільовий сервіс переходу.</param>
        /// <param name="variableName">Назва змінної процесингу.</param>
        /// <param name="value">Значення, що зчитано з карти або введено на сторінці.</param>
        /// <param name="extraVariables">Додаткові змінні процесингу (напр. змінні зчитувача картки), що передаються
        /// на сторінку цільового сервісу.</param>
        private void OpenService(global::Garvifen.BusinessObjects.Service.ServiceInfo service,
            string variableName, string value, IDictionary<string, string> extraVariables = null)
        {
            // With no target service the customer stays on this page and only a warning is logged.
            if (service == null)
            {
                Logger.Warn($"Сервіс для переходу не заданий (змінна {variableName}).");
                return;
            }

            // Extra variables with the same key overwrite the main requisite.
            var serviceVariables = new Dictionary<string, string> { { variableName, value } };
            if (extraVariables != null)
            {
                foreach (var kv in extraVariables)
                {
                    serviceVariables[kv.Key] = kv.Value;
                }
            }

            Context.ModuleContext.ClientServiceContext.RemoveInvalidServices();
            // Маркер переходу з комбінованої сторінки на сторінку цільового сервісу.
            ClientServiceManager.GlobalVariables.SetValue(CombinedPageAutoNext.VariableName, "1");
            UIDispatcher.ShowValidationWindow();
            UIDispatcher.LoadServicePage(service.ID, false, false, serviceVariables, false, false);
        }

        #endregion
    }
}
