/*
 * Runs the page where the user types the confirmation code received by SMS after a call. On
 * initialization it applies the kiosk input masks to either the single `Code` field or `Code4`,
 * creates the Back and Next commands and a `MessagePoller`, and clears the
 * `use_sms_for_payment_confirm` flag. When input is complete it restarts the UI timer and, if
 * auto-complete is on, submits the code at once or after a `System.Timers.Timer` delay marshalled
 * back to the UI thread. Next stops polling and starts the `validate_welvito_code_ft` validation.
 * The validation callbacks show errors or route onward, and `ValidationChanged` resumes polling.
 */
using Dispatcher.Context;
using Dispatcher.Helpers;
using Dispatcher.Helpers.Router;
using Dispatcher.Helpers.UI;
using Dispatcher.Xaml.PhoneNumberVerification.Base;
using Dispatcher.Xaml.PhoneNumberVerification.Models;
using Interfaces.DB.Enums;
using Interfaces.Language;
using Interfaces.UI.Interfaces;
using Garvifen.BusinessObjects.Validation;
using System;
using System.Runtime.CompilerServices;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Dispatcher.Commands;
using Dispatcher.Controls;
using Dispatcher.Controls.Commands;
using Utilities;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Xaml.PhoneNumberVerification
{
    /// <summary>
    /// Страница ввода кода подтверждения из СМС после звонка
    /// </summary>
    public partial class SmsConfirmAfterCall: ClientIdentificationEnterPage
    {
        #region Private members

        private readonly ILanguageContext languageContext = DependencyManager.Resolve<ILanguageContext>();

        /// <summary>
        /// Опрос получения сообщения
        /// </summary>
        private MessagePoller _messagePoller;

        /// <summary>
        /// Таймер задержки
        /// </summary>
        private Timer _autoCompleteDelayTimer;

        /// <summary>
        /// Таймаут подтверждения кода
        /// </summary>
        private static int? _currentTimeout;

        /// <summary>
        /// Проверка смс-кода после его ввода
        /// </summary>
        private static bool? _useAutoComplete;

        /// <summary>
        /// Задержка автоматического ввода кода
        /// </summary>
        private int? _autoCompleteDelay;
        #endregion
        #region Constructors

        /// <summary>
        /// Конструктор
        /// </summary>
        public SmsConfirmAfterCall()
        {
            InitializeComponent();
        }
        #endregion
        /// <summary>
        /// <see cref="IValidatablePage"/>
        /// </summary>
        public override void ValidationChanged(ValidationResult result)
        {
            base.ValidationChanged(result);
            // Resumes the polling that `NextCommandExecute` stops before each validation request.
            _messagePoller.StartPoll();
        }
        protected override void OnInitialized(EventArgs e)
        {
            // The masks and the NumPad binding are set before the base initialization runs.
            SetInputMask();
            base.OnInitialized(e);
            BackCommand = new RelayCommand(BackCommandExecute);
            NextCommand = new RelayCommand(NextCommandExecute);
            // The command properties are plain auto-properties with no change notification, so
            // bindings only pick up the new commands through these explicit notifications.
            NotifyPropertyChanged(nameof(BackCommand));
            NotifyPropertyChanged(nameof(NextCommand));
            Unloaded += SmsConfirmAfterCallUnloaded;
            // Until this line has run, `_messagePoller` is null, and `ValidationChanged` and
            // `NextCommandExecute` both call it.
            _messagePoller = new MessagePoller();

            // The same flag is removed again in `ValidationCompleteInternal`, so it is cleared
            // both on entering the page and after a successful check.
            ClientService.Variables.RemoveVariable("use_sms_for_payment_confirm");
        }

        private void SmsConfirmAfterCallUnloaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribes first so the handler runs once per subscription. Both the poller and
            // the delay timer are disposed and nulled, and a later `StartAutoCompleteDelayTimer`
            // would create a fresh timer.
            Unloaded -= SmsConfirmAfterCallUnloaded;
            _messagePoller?.Dispose();
            _messagePoller = null;
            _autoCompleteDelayTimer?.Dispose();
            _autoCompleteDelayTimer = null;
        }
        /// <summary>
        /// Установить маску ввода
        /// </summary>
        private void SetInputMask()
        {
            // With the setting "1", the single `Code` field is shown, receives the masks and gets
            // the NumPad. Any other value collapses `Code` and applies the masks to `Code4`. That
            // branch sets neither `Code4` visibility nor the NumPad target here.
            if (KioskData.GetKioskProperty(KioskPropertyKeys.IsWelvitoUseOneInput) == "1")
            {
                Code4.Visibility = Visibility.Collapsed;
                Code.Visibility = Visibility.Visible;
                Code.DisplayPattern = KioskData.GetKioskProperty(KioskPropertyKeys.SmsConfirmDisplayPattern);
                Code.FullMask = KioskData.GetKioskProperty(KioskPropertyKeys.SmsConfirmFullMask);
                Code.CompleteMask = KioskData.GetKioskProperty(KioskPropertyKeys.SmsConfirmCompleteMask);
                Code.ProcessMask = KioskData.GetKioskProperty(KioskPropertyKeys.SmsConfirmProcessMask);
                Code.CueText = KioskData.GetKioskProperty(KioskPropertyKeys.SmsConfirmCueText);
                NumPad.AttachedControl = Code;

                return;
            }

            Code.Visibility = Visibility.Collapsed;
            Code4.DisplayPattern = KioskData.GetKioskProperty(KioskPropertyKeys.SmsConfirmDisplayPattern);
            Code4.FullMask = KioskData.GetKioskProperty(KioskPropertyKeys.SmsConfirmFullMask);
            Code4.CompleteMask = KioskData.GetKioskProperty(KioskPropertyKeys.SmsConfirmCompleteMask);
            Code4.ProcessMask = KioskData.GetKioskProperty(KioskPropertyKeys.SmsConfirmProcessMask);
        }

        /// <summary>
        /// Команда Назад
        /// </summary>
        /// <param name="value"></param>
        private void BackCommandExecute(object value)
        {
            // Drops the entered code from the user variables before going back.
            UserVariables.Remove("welvito_code_ft");
            WindowCommands.LoadPreviousPage.Execute(value);
        }

        /// <summary>
        /// Команда "Оплатить"
        /// </summary>
        /// <param name="value"></param>
        private void NextCommandExecute(object value)
        {
            // Polling stops before the WELVITO check, and ValidationChanged restarts it.
            _messagePoller.StopPoll();

            // The request type is what `ValidationCompleteInternal` matches on to decide whether
            // to leave the page.
            RequisitesValidator.BeginValidate(new ValidationParam("validate_welvito_code_ft")
            {
                DoNotCloseValidationScreen = true
            });
        }

        /// <summary>
        /// <see cref="ClientIdentificationEnterPage.InputСompleted"/>
        /// </summary>
        protected override void InputСompleted()
        {
            // The timer is restarted with the base `Timeout` value, not `CurrentTimeout`. With
            // auto-complete on, a delay of 0 submits immediately. Any other value waits that many
            // milliseconds, for example 1500 gives 1.5 s, through the one-shot delay timer.
            base.InputСompleted();
            UIDispatcher.StartTimer(Timeout);
            if (UseAutoComplete)
            {
                if (AutoCompleteDelay == 0)
                {
                    NextCommandExecute(null);
                    return;
                }
                StartAutoCompleteDelayTimer();
            }                
        }

        protected override void InputСompletedChanged()
        {
            // Any change to the input after completion cancels a pending auto-submit. A later
            // completion restarts the full delay.
            _autoCompleteDelayTimer?.Stop();
        }

        /// <summary>
        /// <see cref="ClientIdentificationEnterPage.ValidationFailedInternal"/>
        /// </summary>
        protected override bool ValidationFailedInternal(ValidationParam parameters)
        {
            // The clearing is queued to the UI thread at Normal priority before any branch below
            // is chosen, so it is dispatched whichever branch returns.
            Utilities.Run.OnUiThread(null, () =>
            {
                // Если включена автоматическая валидация смс-кода, то очищаем поле ввода
                if (UseAutoComplete)
                {
                    NumPad?.AttachedControl?.ClearAll();
                }
            }, DispatcherPriority.Normal);

            // Checks run in order. A handled error code comes first, then a non-null
            // `validate_message` shown with a translation attempt, then the generic message 2608
            // when the message is null or empty. Only when none of these applies does the base
            // handling run.
            if (UIDispatcher.HandleValidationErrorCode())
            {
                return true;
            }

            if (ClientServiceManager.CurrentItem.HasNotNullVariable("validate_message"))
            {
                UIDispatcher.ShowInfoMessageBoxWithTryTranslate(ClientServiceManager.CurrentItem.Variables.PopValueFor<string>("validate_message"), 30, true, true);
                return true;
            }

            if (string.IsNullOrEmpty(ClientServiceManager.CurrentItem.Variables.ValueFor<string>("validate_message")))
            {
                UIDispatcher.ShowInfoMessageBox(2608, validationResultTimeOut: 30, backToPreviousPageOnTimeOut: true);
                return true;
            }            

            return base.ValidationFailedInternal(parameters);
        }
        /// <summary>
        /// <see cref="ClientIdentificationEnterPage.ValidationError"/>
        /// </summary>
        protected override void ValidationError(ValidationParam parameters)
        {
            Utilities.Run.OnUiThread(null, () =>
            {
                // Если включена автоматическая валидация смс-кода, то очищаем поле ввода
                if (UseAutoComplete)
                {
                    NumPad?.AttachedControl?.ClearAll();
                }
            }, DispatcherPriority.Normal);

            // The input is cleared as in `ValidationFailedInternal`, and the generic message 2608
            // is shown with a 30-second timeout and a return to the previous page.
            UIDispatcher.ShowInfoMessageBox(2608, validationResultTimeOut: 30, backToPreviousPageOnTimeOut: true);
        }

        /// <summary>
        /// <see cref="ClientIdentificationEnterPage.ValidationCompleteInternal"/>
        /// </summary>
        protected override void ValidationCompleteInternal(ValidationParam parameters)
        {
            // Cleared on every successful validation, before any routing decision.
            ClientService.Variables.RemoveVariable("use_sms_for_payment_confirm");

            //Если пользователь идентифицирован, то мы переходим к вводу ФИЛ
            if (ClientService.Variables.ValueFor<string>("client_confirmed") == "1" && parameters.RequestType == "ValidateAccount")
            {
                // The router for the current pay method loads the page after the last history
                // entry outside this page's area. Removing the verification areas afterwards keeps
                // Back from returning to this flow.
                RouterFactory.GetRouter(ModuleContext.ClientServiceContext.PayMethod).LoadNextPage(UIDispatcher.GetLastPageHistoryWithSkipAreas(PageArea));
                UIDispatcher.RemovePageHistoryAreas(Areas.VerificationsAreas);

                return;
            }
            //При повторной отправке пароля или если пользователь уже идентифицирован производить какие либо действия не требуется
            if (parameters.RequestType == "resend_generate_welvito_code_ft" || (ClientService.Variables.ValueFor<string>("client_confirmed") == "1" && parameters.RequestType == "validate_welvito_code_ft"))
            {
                // Both a resend and a successful code check by an already confirmed client keep
                // the user on this page. For example, `validate_welvito_code_ft` with
                // `client_confirmed` "1" stops here, while any other value falls through to
                // routing.
                return;
            }

            RouterFactory.GetRouter(ModuleContext.ClientServiceContext.PayMethod).LoadNextPage(UIDispatcher.GetLastPageHistoryWithSkipAreas(PageArea));
            UIDispatcher.RemovePageHistoryAreas(Areas.VerificationsAreas);
        }

        /// <summary>
        /// Настройка таймера задержки автоматического ввода кода
        /// </summary>
        private void StartAutoCompleteDelayTimer()
        {
            // The timer is created once with `AutoReset` false, so each `Start` fires once. Its
            // interval is fixed at creation from `AutoCompleteDelay`, which is itself cached per
            // instance.
            _autoCompleteDelayTimer?.Stop();
            if (_autoCompleteDelayTimer == null)
            {
                _autoCompleteDelayTimer = new Timer(AutoCompleteDelay) { AutoReset = false };
                _autoCompleteDelayTimer.Elapsed += AutoCompleteDelayTimer_Elapsed;
            }
            _autoCompleteDelayTimer.Start();
        }

        /// <summary>
        /// Сработал таймер задержки автоматического ввода кода
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AutoCompleteDelayTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // `Elapsed` is raised on a thread-pool thread, so submission is marshalled to the UI
            // thread. `NextButtonEnabled` is read at firing time, so input that became invalid
            // during the delay is not submitted.
            Utilities.Run.OnUiThread(this, () =>
            {
                if (NextButtonEnabled)
                {
                    NextCommandExecute(null);
                }
            }, DispatcherPriority.Normal);
        }

        #region Properties
        
        /// <summary>
        /// This area name is what `GetLastPageHistoryWithSkipAreas` skips when routing onward.
        /// </summary>
        public override string PageArea => "PhoneNumberVerification";
        /// <summary>
        /// Кнопка назад
        /// </summary>
        public ICommand BackCommand { get; set; }

        /// <summary>
        /// Кнопка оплатить
        /// </summary>
        public ICommand NextCommand { get; set; }

        /// <summary>
        /// Таймаут подтверждения кода (в секундах)
        /// </summary>
        public int CurrentTimeout
        {
            get
            {
                int timeout;

                // The cache field is static, so the first read by any instance parses
                // `ConfirmCodeTimeOut` and every later instance reuses that result. "90" gives 90,
                // and an empty or non-numeric value gives 120. `UseAutoComplete` is cached the
                // same static way and is true only for "1".
                return _currentTimeout ?? (_currentTimeout = Int32.TryParse(KioskData.GetKioskProperty(KioskPropertyKeys.ConfirmCodeTimeOut), out timeout) ? timeout : 120).Value;
            }
        }
        /// <summary>
        /// Проверка смс-кода после его ввода
        /// </summary>
        public bool UseAutoComplete => _useAutoComplete ?? (_useAutoComplete = KioskData?.GetKioskProperty(KioskPropertyKeys.UseAutoComplete) == "1").Value;

        /// <summary>
        /// Задержка автоматического ввода кода
        /// </summary>
        protected int AutoCompleteDelay => _autoCompleteDelay ?? (_autoCompleteDelay = KioskData?.GetKioskProperty(KioskPropertyKeys.AutoCompleteDelay).GetValueOrDefault<int>(0)).Value;
        #endregion
    }
}
