/*
 * A WPF kiosk page where the customer types a code that arrives with an incoming call. It runs a
 * recall countdown, can submit the code automatically, and navigates based on validation results.
 * OnInitialized applies the input mask, starts the recall timer, wires the commands and timer
 * events, and creates a message poller that ValidationChanged starts after each result. A finished
 * entry reaches NextCommandExecute, which stops the poller and timer and validates
 * "validate_welvito_code_ft_call". Recall requests go through RecallInternal as
 * "confirm_ft_recall". The Unloaded handler detaches the events and disposes the poller and delay
 * timer.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Dispatcher.Commands;
using Dispatcher.Context;
using Dispatcher.Controls.Commands;
using Dispatcher.Helpers;
using Dispatcher.Helpers.Router;
using Dispatcher.Xaml.PhoneNumberVerification.Base;
using Dispatcher.Xaml.PhoneNumberVerification.Models;
using Interfaces.DB.Enums;
using Interfaces.Language;
using Interfaces.UI.Interfaces;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Validation;
using Utilities;
using Utilities.ExtensionHelpers;
using static Dispatcher.Controls.Areas;

namespace Dispatcher.Xaml.PhoneNumberVerification
{
    /// <summary>
    ///     Логика взаимодействия для IvrCodeEnter.xaml
    /// </summary>
    public partial class IvrCodeEnter : ClientIdentificationEnterPage
    {
        /// <summary>
        /// Remaining recalls, starting at IvrRecallAmount - 1. With an amount of 3 it starts at 2:
        /// the first recall result lowers it to 1 and restarts the timer with true. Later results
        /// find it at 1, change the message and restart with false.
        /// </summary>
        private int _numberOfSMSSendingAttempts;
        /// <summary>
        /// Both fields point at XAML elements and are assigned in InitTimer, which must run before
        /// the event subscriptions in OnInitialized.
        /// </summary>
        private Controls.Buttons.TimerButton RecallTimer;
        private System.Windows.Controls.TextBlock TimerMessage;
        private readonly ILanguageContext languageContext = DependencyManager.Resolve<ILanguageContext>();
        private MessagePoller _messagePoller;
        private System.Timers.Timer _autoCompleteDelayTimer;

        /// <summary>
        /// The cache is static, so the kiosk property is read once and shared by every instance of
        /// the page. A value that fails to parse becomes 1.
        /// </summary>
        private static int? _ivrRecallAmount;
        protected int IvrRecallAmount =>
            (_ivrRecallAmount ?? (_ivrRecallAmount =
                (int.TryParse(KioskData.GetKioskProperty(KioskPropertyKeys.SmsCodeInputTextAndLengthTry), out var value)
                    ? value
                    : 1))).Value;

        private static int? _currentTimeout;
        /// <summary>
        /// Read once per process as well, with a default of 70 when the property does not parse.
        /// The half-time popup receives half of it, so 70 gives 35.
        /// </summary>
        public int CurrentTimeout => (_currentTimeout ?? (_currentTimeout =
            (int.TryParse(KioskData?.GetKioskProperty(KioskPropertyKeys.CallCodeInputWaitingForCallDuration),
                out var value)
                ? value
                : 70))).Value;

        private static int? _autoCompleteDelay;
        /// <summary>
        /// A value of 0 makes InputСompleted submit at once. Any other value is the
        /// System.Timers.Timer interval in milliseconds.
        /// </summary>
        protected int AutoCompleteDelay => (_autoCompleteDelay ??
                                            (_autoCompleteDelay =
                                                KioskData?.GetKioskProperty(KioskPropertyKeys.AutoCompleteDelay)
                                                    .GetValueOrDefault<int>(0))).Value;


        private bool _recallButtonEnabled;

        /// <summary>
        /// Raises PropertyChanged only on a real change. RecallTimer_TimePassed reads it, and
        /// RecallInternal clears it.
        /// </summary>
        public bool ReCallButtonEnabled
        {
            get { return _recallButtonEnabled; }
            set
            {
                if (_recallButtonEnabled == value) return;
                _recallButtonEnabled = value;
                NotifyPropertyChanged(nameof(ReCallButtonEnabled));
            }
        }

        private bool _allowRecall;

        /// <summary>
        /// True only when the kiosk allows more than one call.
        /// </summary>
        public bool AllowRecall
        {
            get { return _allowRecall; }
            set
            {
                if (_allowRecall == value) return;
                _allowRecall = value;
                NotifyPropertyChanged(nameof(AllowRecall));
            }
        }

        public IvrCodeEnter()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The mask and timer are set up before base.OnInitialized. The commands are created
        /// afterwards, and each is announced explicitly because the auto-properties raise no change
        /// notification.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            SetInputMask();
            InitTimer();

            // One call is already under way when the page opens, so only the remaining calls count
            // as recalls.
            _numberOfSMSSendingAttempts = IvrRecallAmount - 1;

            AllowRecall = IvrRecallAmount > 1;

            base.OnInitialized(e);
            ReCallCommand = new RelayCommand(ReCallCommandExecute);
            BackCommand = new RelayCommand(BackCommandExecute);
            NextCommand = new RelayCommand(NextCommandExecute);
            // These handlers are removed again in the Unloaded handler.
            RecallTimer.HalfTimePassed += RecallTimer_HalfTimePassed;
            RecallTimer.TimePassed += RecallTimer_TimePassed;
            Unloaded += EnterLastDigitsOfСallingNumber_Unloaded;
            NotifyPropertyChanged(nameof(ReCallCommand));
            NotifyPropertyChanged(nameof(BackCommand));
            NotifyPropertyChanged(nameof(NextCommand));

            // The poller is only created here. It is first started in ValidationChanged.
            _messagePoller = new MessagePoller();

            //удаляем "use_ivr_code_enter" после перезагрузки страницы
            ClientService.Variables.RemoveVariable("use_ivr_code_enter");
            GlobalVariables.SetValue("CallCnsUsed", "1");
        }

        /// <summary>
        /// When the attempt limit is reached and recall is not enabled, the no-call popup appears
        /// if the customer agreed to a call, or declined but SMS fallback is allowed. Its close
        /// action stops the poller. In every other limited case the resend-limit popup is shown.
        /// Below the limit, the choose-method popup is shown instead.
        /// </summary>
        private void RecallTimer_TimePassed(object sender, EventArgs e)
        {
            var agree = !IsAgreeWithCall && SendSMSIfDisagreeWithCall;
            if (NumberOfAttempts >= SendSMSAfterAttempt && !ReCallButtonEnabled)
                if (IsAgreeWithCall || agree)
                {
                    Run.OnUiThread(this,
                        delegate
                        {
                            UIDispatcher.StartTimer(Timeout);
                            UIDispatcher.ShowNoCallIsReceivedPopup(30, true, () => _messagePoller.StopPoll());
                        }, DispatcherPriority.Normal);
                }
                else
                {
                    UIDispatcher.ShowWelvitoResendLimitPopup(15, true);
                }
            else
                ShowChooseMethodPopup();
        }

        /// <summary>
        /// The entered code is cleared first. The first handler that applies wins and returns true:
        /// a known error code, then a pending validate_message, then a generic message when that
        /// variable is empty.
        /// </summary>
        protected override bool ValidationFailedInternal(ValidationParam parameters)
        {
            NumPad?.AttachedControl?.ClearAll();
            if (UIDispatcher.HandleValidationErrorCode())
                return true;

            if (ClientServiceManager.CurrentItem.HasNotNullVariable("validate_message"))
            {
                UIDispatcher.ShowInfoMessageBoxWithTryTranslate(
                    ClientServiceManager.CurrentItem.Variables.PopValueFor<string>("validate_message"), alwaysDispatch: true);
                return true;
            }

            if (ClientServiceManager.CurrentItem.Variables
                    .ValueFor<string>("validate_message")
                    .IsNullOrEmpty())
            {
                UIDispatcher.ShowInfoMessageBox();
                return true;
            }

            return base.ValidationFailedInternal(parameters);
        }

        protected override void ValidationError(ValidationParam parameters)
        {
            // Clearing is posted to the UI thread through Run.OnUiThread, while the message box
            // call is made directly.
            Run.OnUiThread(null, () => { NumPad?.AttachedControl?.ClearAll(); }, DispatcherPriority.Normal);

            UIDispatcher.ShowInfoMessageBox();
        }

        /// <summary>
        /// Results route as follows. A confirmed ValidateAccount goes to the next page and drops
        /// the verification history. Code generation opens the SMS confirmation page. A recall, or
        /// a confirmed call-code validation, stays here. Anything else goes to the next page.
        /// </summary>
        protected override void ValidationCompleteInternal(ValidationParam parameters)
        {
            //удаляем "use_ivr_code_enter" после валидации
            ClientService.Variables.RemoveVariable("use_ivr_code_enter");

            if ("1".Equals(ClientService.Variables.ValueFor<string>("client_confirmed")) &&
                parameters.RequestType == "ValidateAccount")
            {
                RouterFactory.GetRouter(ModuleContext.ClientServiceContext.PayMethod)
                    .LoadNextPage(UIDispatcher.GetLastPageHistoryWithSkipAreas(PageArea));
                UIDispatcher.RemovePageHistoryAreas(VerificationsAreas);
            }
            else if (parameters.RequestType == "generate_welvito_code_ft")
            {
                UIDispatcher.LoadFinTelNumberSmsConfirmAfterCallPage();
            }
            else
            {
                // Staying matters for recalls: ValidationChanged restarts the countdown and the
                // poller for them on this same page.
                if (parameters.RequestType == "confirm_ft_recall" ||
                    (
                        "1".Equals(ClientService.Variables.ValueFor<string>("client_confirmed")) &&
                        parameters.RequestType == "validate_welvito_code_ft_call"
                    )
                )
                {
                    return;
                }

                RouterFactory.GetRouter(ModuleContext.ClientServiceContext.PayMethod)
                    .LoadNextPage(UIDispatcher.GetLastPageHistoryWithSkipAreas(PageArea));
                UIDispatcher.RemovePageHistoryAreas(VerificationsAreas);
            }
        }

        /// <summary>
        /// A completed entry restarts the page timeout, then submits either immediately or after
        /// AutoCompleteDelay.
        /// </summary>
        protected override void InputСompleted()
        {
            base.InputСompleted();
            UIDispatcher.StartTimer(Timeout);

            if (AutoCompleteDelay == 0)
            {
                NextCommandExecute(null);
            }
            else
            {
                StartAutoCompleteDelayTimer();
            }
        }

        /// <summary>
        /// Editing the code after completion cancels any pending auto-submit.
        /// </summary>
        protected override void InputСompletedChanged()
        {
            _autoCompleteDelayTimer?.Stop();
        }

        /// <summary>
        /// The base handler runs first. After that, every path that does not return early restarts
        /// the poller.
        /// </summary>
        public override void ValidationChanged(ValidationResult result)
        {
            base.ValidationChanged(result);

            // No poll restart for these results: an WELVITO generation request, or a successful
            // validation with the client already confirmed.
            if (result.Parameters?.RequestType == "generate_welvito_code_ft" ||
                (result.Status == ValidationStatus.Success &&
                 "1".Equals(ClientService.Variables.ValueFor<string>("client_confirmed"))))
            {
                return;
            }
            else if (result.Parameters?.RequestType == "confirm_ft_recall")
            {
                // The countdown restarts in recall mode while more than one recall remains. At
                // exactly one, the text switches to a wait-for-call message and the timer starts
                // with false. At zero or below, only the poller restarts.
                if (_numberOfSMSSendingAttempts > 1)
                {
                    _numberOfSMSSendingAttempts--;
                    RecallTimer.StartTimer(true);
                }
                else if (_numberOfSMSSendingAttempts == 1)
                {
                    TimerMessage.Text =
                        languageContext.Translate(((int)Lang.CALL_COME_IN_NEXT_SECONDS).ToString(),
                            "Очікуйте дзвінок протягом:");
                    RecallTimer.StartTimer(false);
                }
            }
            else
            {
                // Other results, such as a rejected code, continue the recall timer that
                // NextCommandExecute stopped.
                RecallTimer.ContinueTimer();
            }

            _messagePoller.StartPoll();
        }

        /// <summary>
        /// Undoes every subscription made in OnInitialized and StartAutoCompleteDelayTimer, so the
        /// page object no longer receives timer or poller events after it leaves the screen.
        /// </summary>
        private void EnterLastDigitsOfСallingNumber_Unloaded(object sender, RoutedEventArgs e)
        {
            RecallTimer.HalfTimePassed -= RecallTimer_HalfTimePassed;
            RecallTimer.TimePassed -= RecallTimer_TimePassed;
            Unloaded -= EnterLastDigitsOfСallingNumber_Unloaded;
            _messagePoller?.Dispose();
            _messagePoller = null;
            if (_autoCompleteDelayTimer != null)
                _autoCompleteDelayTimer.Elapsed -= AutoCompleteDelayTimer_Elapsed;
            _autoCompleteDelayTimer?.Dispose();
            _autoCompleteDelayTimer = null;

            //удаляем "used_ivr_code_enter" после выхода со страницы
            ClientService.Variables.RemoveVariable("used_ivr_code_enter");
        }

        /// <summary>
        /// No reminder is shown once a complete code is entered.
        /// </summary>
        private void RecallTimer_HalfTimePassed(object sender, System.EventArgs arg)
        {
            if (NextButtonEnabled)
                return;

            UIDispatcher.ShowStillWaitingForCallPopup(CurrentTimeout / 2);
        }

        /// <summary>
        /// Two input controls exist. When the display-method property is "1", Code is shown, gets
        /// the masks and is attached to the numpad. Otherwise Code is collapsed and Code4 gets the
        /// masks.
        /// </summary>
        private void SetInputMask()
        {
            //Костыльный хардкод, потому что общего контрола, который удобно мапить на xml не нашлось
            if (KioskData.GetKioskProperty(KioskPropertyKeys.FullNumberInputDisplayMethod) == "1")
            {
                Code4.Visibility = Visibility.Collapsed;
                Code.Visibility = Visibility.Visible;

                Code.DisplayPattern = KioskData.GetKioskProperty(KioskPropertyKeys.DisplayPattern);
                Code.FullMask = KioskData.GetKioskProperty(KioskPropertyKeys.FullMask);
                Code.CompleteMask = KioskData.GetKioskProperty(KioskPropertyKeys.CompleteMask);
                Code.ProcessMask = KioskData.GetKioskProperty(KioskPropertyKeys.ProcessMask);
                Code.CueText = KioskData.GetKioskProperty(KioskPropertyKeys.CueText);
                NumPad.AttachedControl = Code;

                return;
            }

            Code.Visibility = Visibility.Collapsed;

            //предыдущий иф - не трогать!!
            Code4.DisplayPattern = KioskData.GetKioskProperty(KioskPropertyKeys.DisplayPattern);
            Code4.FullMask = KioskData.GetKioskProperty(KioskPropertyKeys.FullMask);
            Code4.CompleteMask = KioskData.GetKioskProperty(KioskPropertyKeys.CompleteMask);
            Code4.ProcessMask = KioskData.GetKioskProperty(KioskPropertyKeys.ProcessMask);
        }

        /// <summary>
        /// The timer starts in recall mode only when more than one call is allowed, matching
        /// AllowRecall.
        /// </summary>
        private void InitTimer()
        {
            RecallTimer = RecallTimerAutocomplete;
            TimerMessage = TimerMessageAutocomplete;
            RecallTimer.StartTimer(IvrRecallAmount > 1 ? true : false);
        }

        /// <summary>
        /// A single timer is reused. Stop before Start makes a repeated completion wait the full
        /// delay again, and AutoReset false makes it fire once.
        /// </summary>
        private void StartAutoCompleteDelayTimer()
        {
            _autoCompleteDelayTimer?.Stop();

            if (_autoCompleteDelayTimer == null)
            {
                _autoCompleteDelayTimer = new Timer(AutoCompleteDelay) {AutoReset = false};
                _autoCompleteDelayTimer.Elapsed += AutoCompleteDelayTimer_Elapsed;
            }

            _autoCompleteDelayTimer.Start();
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed off the UI thread, so the check is marshalled.
        /// NextButtonEnabled is re-read because the input may have changed during the delay.
        /// </summary>
        private void AutoCompleteDelayTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            Run.OnUiThread(this,
                delegate
                {
                    if (NextButtonEnabled)
                    {
                        NextCommandExecute(null);
                    }
                }, DispatcherPriority.Normal);
        }

        private void ReCallCommandExecute(object value)
        {
            ShowChooseMethodPopup();
        }

        /// <summary>
        /// Stops polling and restarts the timeout before requesting a recall. The request is marked
        /// as coming from this page, and the recall button is disabled until the result arrives.
        /// </summary>
        private void RecallInternal()
        {
            _messagePoller.StopPoll();
            UIDispatcher.StartTimer(Timeout);
            ClientService.Variables.SetValue("used_ivr_code_enter", "1", VariableType.ReadOnly);
            RequisitesValidator.BeginValidate(new ValidationParam("confirm_ft_recall"));
            ReCallButtonEnabled = false;
        }

        /// <summary>
        /// The stored code is discarded so that the previous page starts without it.
        /// </summary>
        private void BackCommandExecute(object value)
        {
            UserVariables.Remove("welvito_code_ft");

            WindowCommands.LoadPreviousPage.Execute(value);
        }

        /// <summary>
        /// Polling and the countdown stop while the code is checked. DoNotCloseValidationScreen
        /// keeps the validation screen open while this happens.
        /// </summary>
        private void NextCommandExecute(object value)
        {
            _messagePoller.StopPoll();
            RecallTimer.StopTimer();
            ClientService.Variables.SetValue("used_ivr_code_enter", "1", VariableType.ReadOnly);
            RequisitesValidator.BeginValidate(new ValidationParam("validate_welvito_code_ft_call")
                {DoNotCloseValidationScreen = true});
        }

        /// <summary>
        /// SendTelegramCode, CallMe and CallYourself all perform the same recall request on this
        /// page.
        /// </summary>
        protected override void SendTelegramCode()
        {
            RecallInternal();
        }

        protected override void CallMe()
        {
            RecallInternal();
        }

        protected override void CallYourself()
        {
            RecallInternal();
        }

        /// <summary>
        /// LoadNextPage skips history entries in this area when choosing the next page.
        /// </summary>
        public override string PageArea => "PhoneNumberVerification";
        public ICommand ReCallCommand { get; set; }
        public ICommand BackCommand { get; set; }
        public ICommand NextCommand { get; set; }
    }
}
