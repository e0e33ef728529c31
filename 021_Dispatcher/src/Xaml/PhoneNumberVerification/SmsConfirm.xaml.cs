using Dispatcher.Controls;
using Dispatcher.Controls.Commands;
using Dispatcher.Helpers;
using Dispatcher.Helpers.Router;
using Dispatcher.Helpers.UI;
using Dispatcher.Xaml.PhoneNumberVerification.Base;
using Interfaces.DB.Enums;
using Interfaces.Language;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Validation;
using System;
using System.Windows;
using System.Windows.Input;
using Dispatcher.Commands;
using Dispatcher.Context;
using Dispatcher.Xaml.PhoneNumberVerification.Models;
using Utilities;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Xaml.PhoneNumberVerification
{
    /// <summary>
    /// Страница ввода кода подтверждения из СМС
    /// </summary>
    public partial class SmsConfirm: ClientIdentificationEnterPage
    {
        #region Private members

        private readonly ILanguageContext languageContext = DependencyManager.Resolve<ILanguageContext>();

        /// <summary>
        /// Опрос получения сообщения
        /// </summary>
        private MessagePoller _messagePoller;

        /// <summary>
        /// Количество попыток повторной отправки СМС-пароля
        /// </summary>
        private int _numberOfSMSSendingAttempts;

        /// <summary>
        /// Доступна ли кнопка повторной отправки СМС-пароля
        /// </summary>
        private bool _resendButtonEnabled;

        #endregion

        #region Constructor

        public SmsConfirm()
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
            // Polling resumes after every validation change. NextCommandExecute and
            // ResendCommandExecute stop it before sending a request.
            _messagePoller.StartPoll();
        }
        protected override void OnInitialized(EventArgs e)
        {
            Sms.DisplayPattern = KioskData.GetKioskProperty(KioskPropertyKeys.SmsConfirmDisplayPattern);
            Sms.FullMask = KioskData.GetKioskProperty(KioskPropertyKeys.SmsConfirmFullMask);
            Sms.CompleteMask = KioskData.GetKioskProperty(KioskPropertyKeys.SmsConfirmCompleteMask);
            Sms.ProcessMask = KioskData.GetKioskProperty(KioskPropertyKeys.SmsConfirmProcessMask);
            Sms.CueText = KioskData.GetKioskProperty(KioskPropertyKeys.SmsConfirmCueText);
            // Remaining attempts start at the configured resend amount, read once per page.
            _numberOfSMSSendingAttempts = SMSCodesResendsAmount;

            base.OnInitialized(e);

            ResendSmsCommand = new RelayCommand(ResendCommandExecute);
            BackCommand = new RelayCommand(BackCommandExecute);
            NextCommand = new RelayCommand(NextCommandExecute);
            NotifyPropertyChanged(nameof(ResendSmsCommand));
            NotifyPropertyChanged(nameof(BackCommand));
            NotifyPropertyChanged(nameof(NextCommand));
            Unloaded += SmsConfirmUnloaded;

            _messagePoller = new MessagePoller();
        }

        private void SmsConfirmUnloaded(object sender, RoutedEventArgs e)
        {
            // The handler unsubscribes itself and drops the poller. The commands and
            // ValidationChanged use _messagePoller without a null check, so they must not run
            // after unload.
            Unloaded -= SmsConfirmUnloaded;
            _messagePoller?.Dispose();
            _messagePoller = null;
        }

        public override string PageArea => "PhoneNumberVerification";

        #region Properties

        /// <summary>
        /// Таймаут подтверждения кода (в секундах)
        /// </summary>
        public int CurrentTimeout
        {
            get
            {
                int timeout;

                if (!Int32.TryParse(KioskData.GetKioskProperty(KioskPropertyKeys.ConfirmCodeTimeOut), out timeout))
                {
                    // Read and parsed on every access. Falls back to 120 seconds when the setting
                    // is missing or not an integer.
                    return 120;
                }

                return timeout;
            }
        }

        /// <summary>
        /// Кнопка повторной отправки СМС-пароля
        /// </summary>
        public ICommand ResendSmsCommand { get; set; }

        /// <summary>
        /// Кнопка назад
        /// </summary>
        public ICommand BackCommand { get; set; }

        /// <summary>
        /// Кнопка оплатить
        /// </summary>
        public ICommand NextCommand { get; set; }

        /// <summary>
        /// Настройка, сколько раз можно будет отправить СМС
        /// </summary>
        protected int SMSCodesResendsAmount
        {
            get
            {
                int numberSMSResendsAmount;

                if (!Int32.TryParse(KioskData.GetKioskProperty(KioskPropertyKeys.SMSCodesResendsAmount), out numberSMSResendsAmount))
                {
                    // Falls back to 1 when the setting is missing or not an integer. A value of 1
                    // or less means a resend never restarts the countdown.
                    return 1;
                }

                return numberSMSResendsAmount;
            }
        }

        /// <summary>
        /// Доступна ли кнопка повторной отправки СМС-пароля
        /// </summary>
        public bool ResendButtonEnabled
        {
            get { return _resendButtonEnabled; }

            set
            {
                // Assigning the same value raises no change notification.
                if (_resendButtonEnabled == value)
                {
                    return;
                }

                _resendButtonEnabled = value;
                NotifyPropertyChanged("ResendButtonEnabled");
            }
        }

        #endregion
        /// <summary>
        /// <see cref="ClientIdentificationEnterPage.ValidationFailedInternal"/>
        /// </summary>
        protected override bool ValidationFailedInternal(ValidationParam parameters)
        {
            // Error codes handled by UIDispatcher end processing before any message is shown here.
            if (UIDispatcher.HandleValidationErrorCode())
            {
                return true;
            }

            // A server message takes precedence over the generic one. It is shown with a
            // translation attempt and a 30-second timeout.
            if (ClientServiceManager.CurrentItem.HasNotNullVariable("validate_message"))
            {
                UIDispatcher.ShowInfoMessageBoxWithTryTranslate(ClientServiceManager.CurrentItem.Variables.ValueFor<string>("validate_message"), 30, true, true);
                return true;
            }

            // Without a server message, the generic message 2608 is shown, and it goes back to the
            // previous page after 30 seconds.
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
            UIDispatcher.ShowInfoMessageBox(2608, validationResultTimeOut: 30, backToPreviousPageOnTimeOut: true);
        }
        /// <summary>
        /// <see cref="ClientIdentificationEnterPage.ValidationCompleteInternal"/>
        /// </summary>
        protected override void ValidationCompleteInternal(ValidationParam parameters)
        {
            //Если пользователь идентифицирован, то мы переходим к вводу ФИЛ
            if (ClientService.Variables.ValueFor<string>("client_confirmed") == "1" && parameters.RequestType == "ValidateAccount")
            {
                // The next page is looked up in history, skipping this page's area, before the
                // verification areas are cleared from that history.
                RouterFactory.GetRouter(ModuleContext.ClientServiceContext.PayMethod).LoadNextPage(UIDispatcher.GetLastPageHistoryWithSkipAreas(PageArea));
                UIDispatcher.RemovePageHistoryAreas(Areas.VerificationsAreas);

                return;
            }
            //При повторной отправке пароля или если пользователь уже идентифицирован производить какие либо действия не требуется
            if (parameters.RequestType == "resend_generate_welvito_code_ft" || (ClientService.Variables.ValueFor<string>("client_confirmed") == "1" && parameters.RequestType == "validate_welvito_code_ft"))
            {
                return;
            }

            RouterFactory.GetRouter(ModuleContext.ClientServiceContext.PayMethod).LoadNextPage(UIDispatcher.GetLastPageHistoryWithSkipAreas(PageArea));
            UIDispatcher.RemovePageHistoryAreas(Areas.VerificationsAreas);
        }

        #region Commands

        /// <summary>
        /// Команда отправить смс повторно
        /// </summary>
        /// <param name="value"></param>
        private void ResendCommandExecute(object value)
        {
            // Polling is stopped before the resend request, and ValidationChanged starts it again.
            _messagePoller.StopPoll();
            RequisitesValidator.BeginValidate(new ValidationParam("resend_generate_welvito_code_ft"));
            ResendButtonEnabled = false;

            // Only while more than one attempt is left is the counter lowered and the countdown
            // restarted. With the setting at 3, the first two resends take it 3→2→1 and restart
            // the timer, and the third does not. With 1, even the first resend skips it. The
            // timer's TimeIsUp sets ResendButtonEnabled back to true when its countdown ends.
            if (_numberOfSMSSendingAttempts > 1)
            {
                _numberOfSMSSendingAttempts--;
                TimerButton.StartTimer(true);
            }
        }
        /// <summary>
        /// Команда Назад
        /// </summary>
        /// <param name="value"></param>
        private void BackCommandExecute(object value)
        {
            // The typed code is removed so it is not carried back to the previous page.
            UserVariables.Remove("welvito_code_ft");
            WindowCommands.LoadPreviousPage.Execute(value);
        }

        /// <summary>
        /// Команда "Оплатить"
        /// </summary>
        /// <param name="value"></param>
        private void NextCommandExecute(object value)
        {
            // Polling and the resend countdown stop while the code is being checked.
            // DoNotCloseValidationScreen is set for this request.
            _messagePoller.StopPoll();
            TimerButton.StopTimer();

            RequisitesValidator.BeginValidate(new ValidationParam("validate_welvito_code_ft")
            {
                DoNotCloseValidationScreen = true
            });
        }
        #endregion Commands
    }
}
