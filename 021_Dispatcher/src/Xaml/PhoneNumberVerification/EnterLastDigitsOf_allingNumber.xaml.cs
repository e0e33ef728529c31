/*
 * Runs the kiosk page where the client enters the last digits of the number that called them, and
 * drives the recall countdown, repeat-call requests and submission of the entered code.
 * OnInitialized sets up the input mask, picks one of two timer/message pairs and wires commands.
 * Recall requests (RecallInternal) and code submission (NextCommandExecute) both go through
 * RequisitesValidator with different request types. Validation results come back through
 * ValidationChanged, which restarts or resumes the countdown and the message poller. They also
 * come back through ValidationCompleteInternal, which decides navigation. Unloaded detaches the
 * timer handlers and disposes the poller and the auto-complete timer.
 */
namespace Dispatcher.Xaml.PhoneNumberVerification
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using Dispatcher.Commands;
    using Dispatcher.Context;
    using Dispatcher.Controls.Buttons;
    using Dispatcher.Controls.Inputs;
    using Dispatcher.Helpers;
    using Dispatcher.Helpers.Router;
    using Dispatcher.Xaml.PhoneNumberVerification.Base;
    using Dispatcher.Xaml.PhoneNumberVerification.Models;
    using Interfaces;
    using Interfaces.Language;
    using Interfaces.DB.Enums;
    using Utilities;
    using Utilities.ExtensionHelpers;
    using Garvifen.BusinessObjects.Client;
    using Garvifen.BusinessObjects.Validation;
    using Garvifen.BusinessObjects;
    using System.Windows.Threading;
    using Garvifen.BusinessObjects.Enums;
    using Interfaces.UI.Interfaces;
    using Dispatcher.Controls.Commands;
    using Dispatcher.Controls.Keyboards;
    using static Dispatcher.Controls.Areas;
    using System.Windows.Forms;
    using Timer = System.Timers.Timer;
    using ValidationResult = Garvifen.BusinessObjects.Validation.ValidationResult;
    using System.Timers;

    /// <summary>
    /// Interaction logic for EnterLastDigitsOfСallingNumber.xaml
    /// </summary>
    public partial class EnterLastDigitsOfСallingNumber : ClientIdentificationEnterPage
    {
        private readonly ILanguageContext languageContext = DependencyManager.Resolve<ILanguageContext>();

        /// <summary>
        /// Remaining number of repeated call requests.
        /// </summary>
        private int _numberOfSMSSendingAttempts;

        private TimerButton RecallTimer;
        private TextBlock TimerMessage;

        public override string PageArea => "PhoneNumberVerification";

        public ICommand ReCallCommand { get; set; }

        public ICommand BackCommand { get; set; }

        public ICommand NextCommand { get; set; }

        private MessagePoller _messagePoller;

        private Timer _autoCompleteDelayTimer;

        /// <summary>
        /// Parsed once and cached in a static field, so the first page instance fixes the value for
        /// every later instance in the process. A missing or non-numeric property gives 1.
        /// </summary>
        protected int SMSCodesResendsAmount => _SMSCodesResendsAmount ?? (_SMSCodesResendsAmount = (int.TryParse(KioskData.GetKioskProperty(KioskPropertyKeys.SMSCodesResendsAmount), out var result) ? result : 1)).Value;

        private static int? _SMSCodesResendsAmount;

        /// <summary>
        /// Seconds-like countdown length, cached statically like the other settings, defaulting to
        /// 120 when the property is missing or unparseable; RecallTimer_HalfTimePassed shows half
        /// of it, e.g. 60.
        /// </summary>
        public int CurrentTimeout =>
            _currentTimeout ?? (_currentTimeout = int.TryParse(KioskData?.GetKioskProperty(KioskPropertyKeys.SMSCodeValidationTimeout), out var result) ? result : 120).Value;

        private static int? _currentTimeout;

        /// <summary>
        /// Автозаполнение поля ввода
        /// </summary>
        public bool UseAutoComplete =>
            _useAutoComplete ?? (_useAutoComplete = KioskData?.GetKioskProperty(KioskPropertyKeys.UseNumberKeyboardAutoComplete) == "1").Value;

        private static bool? _useAutoComplete;

        /// <summary>
        /// Задержка перед автозаполнением
        /// </summary>
        protected int AutoCompleteDelay =>
            _autoCompleteDelay ?? (_autoCompleteDelay = KioskData?.GetKioskProperty(KioskPropertyKeys.NumberKeyboardDelay).GetValueOrDefault<int>(0)).Value;

        private static int? _autoCompleteDelay;

        public EnterLastDigitsOfСallingNumber()
        {
            this.InitializeComponent();
        }

        protected override void OnInitialized(EventArgs e)
        {
            this.SetInputMask();

            // Must run before the handlers are attached below, because it assigns RecallTimer; it
            // also starts the first countdown with StartTimer(true).
            this.InitTimer();

            this._numberOfSMSSendingAttempts = this.SMSCodesResendsAmount;

            base.OnInitialized(e);

            this.ReCallCommand = new RelayCommand(this.ReCallCommandExecute);
            this.BackCommand = new RelayCommand(this.BackCommandExecute);
            this.NextCommand = new RelayCommand(this.NextCommandExecute);

            RecallTimer.HalfTimePassed += this.RecallTimer_HalfTimePassed;
            RecallTimer.TimePassed += this.RecallTimer_TimePassed;

            this.Unloaded += this.EnterLastDigitsOfСallingNumber_Unloaded;

            // The commands are created after InitializeComponent, so bindings that already read
            // them see null until these notifications are raised.
            NotifyPropertyChanged(nameof(this.ReCallCommand));
            NotifyPropertyChanged(nameof(this.BackCommand));
            NotifyPropertyChanged(nameof(this.NextCommand));

            this._messagePoller = new MessagePoller();

            // Cleared here and again in ValidationCompleteInternal.
            ClientService.Variables.RemoveVariable("use_last_digits_of_сalling_number_enter");

            GlobalVariables.SetValue("CallCnsUsed", "1");
        }

        private void RecallTimer_TimePassed(object sender, EventArgs e)
        {
            // The first branch applies only once enough attempts have been made and the recall
            // button is not already enabled; otherwise the client is offered the choice of
            // confirmation method again.
            if (this.NumberOfAttempts >= this.SendSMSAfterAttempt && !this.ReCallButtonEnabled)
            {
                // The second clause reduces to SendSMSIfDisagreeWithCall when IsAgreeWithCall is
                // false, so the no-call popup shows either on agreement or when that setting
                // allows it.
                if (IsAgreeWithCall || !IsAgreeWithCall && SendSMSIfDisagreeWithCall) {
                    this.OnUiThread(() => {
                        UIDispatcher.StartTimer(Timeout);
                        // Closing this popup stops the message poller.
                        UIDispatcher.ShowNoCallIsReceivedPopup(30, true,
                            () => { this._messagePoller.StopPoll(); });
                    });
                }
                else {
                    UIDispatcher.ShowWelvitoResendLimitPopup(15, true);
                }
            }
            else
            {
                this.ShowChooseMethodPopup();
            }
        }

        private bool _recallButtonEnabled;

        public bool ReCallButtonEnabled
        {
            get { return this._recallButtonEnabled; }
            set
            {
                if (this._recallButtonEnabled != value)
                {
                    this._recallButtonEnabled = value;
                    this.NotifyPropertyChanged(nameof(this.ReCallButtonEnabled));
                }
            }
        }

        protected override bool ValidationFailedInternal(ValidationParam parameters)
        {
            // The input is cleared only in auto-complete mode, so the next full entry can trigger
            // submission again; the clear is marshalled to the UI thread because this may run off
            // it.
            global::Utilities.Run.OnUiThread(null, () => {
                if (this.UseAutoComplete)
                    this.NumPad?.AttachedControl?.ClearAll();
            });
            // The checks run in order, and each of the first three returns true without reaching
            // the base implementation.
            if (UIDispatcher.HandleValidationErrorCode()) {
                return true;
            }

            if (this.ClientServiceManager.CurrentItem.HasNotNullVariable("validate_message"))
            {
                // PopValueFor reads and removes the message, so the same text is not shown on a
                // later failure.
                UIDispatcher.ShowInfoMessageBoxWithTryTranslate(
                    this.ClientServiceManager.CurrentItem.Variables.PopValueFor<string>(
                        "validate_message"),
                    30,
                    true);
                return true;
            }

            if (string.IsNullOrEmpty(this.ClientServiceManager.CurrentItem.Variables.ValueFor<string>(
                "validate_message")))
            {
                UIDispatcher.ShowInfoMessageBox(2608, 30);

                return true;
            }

            return base.ValidationFailedInternal(parameters);
        }

        protected override void ValidationError(ValidationParam parameters)
        {
            global::Utilities.Run.OnUiThread(null, () => {
                if (this.UseAutoComplete)
                    this.NumPad?.AttachedControl?.ClearAll();
            });
            UIDispatcher.ShowInfoMessageBox(2608, 30);
        }

        protected override void ValidationCompleteInternal(ValidationParam parameters)
        {
            ClientService.Variables.RemoveVariable("use_last_digits_of_сalling_number_enter");
            // The order of branches matters: a confirmed ValidateAccount result navigates first,
            // and only then are the recall-specific request types examined.
            if (ClientService.Variables.ValueFor<string>("client_confirmed") == "1" && parameters.RequestType == "ValidateAccount")
            {
                // Moves to the next page chosen by the pay-method router, skipping history entries
                // in this page's area, then drops the verification areas from history.
                RouterFactory.GetRouter(ModuleContext.ClientServiceContext.PayMethod).LoadNextPage(
                    UIDispatcher.GetLastPageHistoryWithSkipAreas(PageArea));
                UIDispatcher.RemovePageHistoryAreas(VerificationsAreas);
            }
            else if (parameters.RequestType == "generate_welvito_code_ft")
            {
                UIDispatcher.LoadFinTelNumberSmsConfirmAfterCallPage(null, true);
            }
            else if (parameters.RequestType == "confirm_ft_recall" || ClientService.Variables.ValueFor<string>("client_confirmed") == "1" && parameters.RequestType == "validate_welvito_code_ft_call")
            {

            }
            else
            {
                RouterFactory.GetRouter(ModuleContext.ClientServiceContext.PayMethod).LoadNextPage(
                    UIDispatcher.GetLastPageHistoryWithSkipAreas(PageArea));
                UIDispatcher.RemovePageHistoryAreas(VerificationsAreas);
            }
            
        }

        protected override void InputСompleted() {
            base.InputСompleted();
            // Restarts the page timeout on each completed entry.
            UIDispatcher.StartTimer(Timeout);
            if (this.UseAutoComplete)
            {
                if (this.AutoCompleteDelay == 0)
                {
                    NextCommandExecute(null);
                }
                else
                {
                    this.StartAutoCompleteDelayTimer();
                }
            }
        }

        protected override void InputСompletedChanged()
        {
            // Any edit after completion cancels a pending delayed submission, so a stale completed
            // value is not sent.
            if (this._autoCompleteDelayTimer != null) _autoCompleteDelayTimer.Stop();
        }

        public override void ValidationChanged(ValidationResult result)
        {
            base.ValidationChanged(result);

            // Returning here skips restarting the poller, which NextCommandExecute or
            // RecallInternal stopped before validating.
            if (result.Parameters?.RequestType == "generate_welvito_code_ft" || 
                (result.Status == ValidationStatus.Success &&
                ClientService.Variables.ValueFor<string>("client_confirmed") == "1"))
            {
                return;
            }
            else if (result.Parameters?.RequestType == "confirm_ft_recall")
            {
                // Example with SMSCodesResendsAmount 3: the first recall result gives 2 and the
                // second gives 1, both restarting with StartTimer(true). The third hits the ==1
                // branch, changes the message and starts with false, leaving the count at 1. A
                // count of 0 or less matches neither branch.
                if (this._numberOfSMSSendingAttempts > 1)
                {
                    this._numberOfSMSSendingAttempts--;

                    RecallTimer.StartTimer(true);
                }
                else if (this._numberOfSMSSendingAttempts == 1)
                {
                    this.TimerMessage.Text = languageContext.Translate(2639.ToString(), "Очікуйте дзвінок протягом:");
                    RecallTimer.StartTimer(false);
                }
            }
            else
            {
                // Any other result, such as a failed code check, resumes the countdown stopped in
                // NextCommandExecute instead of restarting it.
                RecallTimer.ContinueTimer();
            }
            _messagePoller.StartPoll();
        }

        private void EnterLastDigitsOfСallingNumber_Unloaded(object sender, RoutedEventArgs e)
        {
            // Detaching these handlers stops the timer controls from calling back into this page
            // after it leaves the tree.
            RecallTimer.HalfTimePassed -= this.RecallTimer_HalfTimePassed;
            RecallTimer.TimePassed -= this.RecallTimer_TimePassed;

            this.Unloaded -= this.EnterLastDigitsOfСallingNumber_Unloaded;

            _messagePoller?.Dispose();
            _messagePoller = null;

            // The Elapsed handler is removed before disposal and the field is nulled, so
            // StartAutoCompleteDelayTimer would build a fresh timer if called again.
            if (_autoCompleteDelayTimer != null)
                _autoCompleteDelayTimer.Elapsed -= this.AutoCompleteDelayTimer_Elapsed;

            _autoCompleteDelayTimer?.Dispose();
            _autoCompleteDelayTimer = null;
        }

        private void RecallTimer_HalfTimePassed(object sender, EventArgs e)
        {
            // No reminder popup once the entered code is ready to submit.
            if (this.NextButtonEnabled) return;

            UIDispatcher.ShowStillWaitingForCallPopup(this.CurrentTimeout / 2, true);
        }

        private void SetInputMask()
        {
            if (KioskData.GetKioskProperty(KioskPropertyKeys.UseNumberKeyboard) == "1")
            {
                this.Code4.Visibility = Visibility.Collapsed;
                this.Code.Visibility = Visibility.Visible;

                this.Code.DisplayPattern = KioskData.GetKioskProperty(KioskPropertyKeys.NumberKeyboardDisplayPattern);
                this.Code.FullMask = KioskData.GetKioskProperty(KioskPropertyKeys.NumberKeyboardFullMask);
                this.Code.CompleteMask = KioskData.GetKioskProperty(KioskPropertyKeys.NumberKeyboardCompleteMask);
                this.Code.ProcessMask = KioskData.GetKioskProperty(KioskPropertyKeys.NumberKeyboardProcessMask);
                this.Code.CueText = KioskData.GetKioskProperty(KioskPropertyKeys.NumberKeyboardCueText);

                // In this mode the number keyboard drives the masked label; in the other mode Code4
                // stays visible and keeps the keypad the page attaches to it.
                this.NumPad.AttachedControl = this.Code;
            }
            else
            {
                this.Code.Visibility = Visibility.Collapsed;

                this.Code4.DisplayPattern = KioskData.GetKioskProperty(KioskPropertyKeys.NumberKeyboardDisplayPattern);
                this.Code4.FullMask = KioskData.GetKioskProperty(KioskPropertyKeys.NumberKeyboardFullMask);
                this.Code4.CompleteMask = KioskData.GetKioskProperty(KioskPropertyKeys.NumberKeyboardCompleteMask);
                this.Code4.ProcessMask = KioskData.GetKioskProperty(KioskPropertyKeys.NumberKeyboardProcessMask);
            }
        }

        /// <summary>
        /// Auto-complete mode and next-button mode each have their own timer control and message
        /// block in the XAML; only the chosen pair is used afterwards.
        /// </summary>
        private void InitTimer()
        {
            this.RecallTimer = this.UseAutoComplete ? this.RecallTimerAutocomplete : this.RecallTimerNextButton;
            this.TimerMessage = this.UseAutoComplete ? this.TimerMessageAutocomplete : this.TimerMessageNextButton;
            RecallTimer.StartTimer(true);
        }

        private void StartAutoCompleteDelayTimer()
        {
            // The timer is created once and reused; stopping first makes a repeated completion
            // restart the full delay rather than let an earlier countdown fire.
            this._autoCompleteDelayTimer?.Stop();

            if (this._autoCompleteDelayTimer == null)
            {
                // AutoReset false makes it fire once per Start.
                this._autoCompleteDelayTimer = new Timer(AutoCompleteDelay) { AutoReset = false };
                this._autoCompleteDelayTimer.Elapsed += this.AutoCompleteDelayTimer_Elapsed;

            }
            this._autoCompleteDelayTimer.Start();
        }

        private void AutoCompleteDelayTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so the check and
            // submission are moved to the UI thread. NextButtonEnabled is rechecked there in case
            // the input changed meanwhile.
            this.OnUiThread(() => {
                if (this.NextButtonEnabled)
                    NextCommandExecute(null);
            });
        }

        /// <summary>
        /// Показ выбора способа повторного подтверждения.
        /// </summary>
        private void ReCallCommandExecute(object value)
        {
            this.ShowChooseMethodPopup();
        }

        /// <summary>
        /// Shared by all three repeat methods. The confirm_ft_recall result reaches
        /// ValidationChanged, which manages the remaining attempts and restarts the countdown.
        /// </summary>
        private void RecallInternal()
        {
            _messagePoller.StopPoll();
            UIDispatcher.StartTimer(Timeout);
            this.RequisitesValidator.BeginValidate(new ValidationParam(requestType: "confirm_ft_recall"));
            // The recall button stays disabled until something else re-enables it, which also
            // affects the first branch of RecallTimer_TimePassed.
            this.ReCallButtonEnabled = false;
        }

        private void BackCommandExecute(object value)
        {
            // The stored code is removed so the previous page does not see a value from this
            // attempt.
            UserVariables.Remove("welvito_code_ft");

            WindowCommands.LoadPreviousPage.Execute(value);
        }

        private void NextCommandExecute(object value)
        {
            this._messagePoller.StopPoll();
            // Poller and countdown are stopped so neither fires while the code is being validated;
            // ValidationChanged resumes them unless the client is confirmed.
            RecallTimer.StopTimer();

            this.RequisitesValidator.BeginValidate(new ValidationParam(requestType: "validate_welvito_code_ft_call") { DoNotCloseValidationScreen = true });
        }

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
    }
}
