/*
 * Drives the code-entry step of call-yourself phone verification. The user types a code on the
 * numpad, and the Next command or auto-complete (immediate or delayed) sends a
 * validate_welvito_code_ft_call request through RequisitesValidator. A recall timer paces the
 * wait: it shows a still-waiting popup at half time, and at expiry a no-call, resend-limit or
 * choose-method popup. Recall requests (confirm_ft_recall) from the call command or the three
 * method overrides count down a recall budget. Call, Next and recall stop the message poller
 * before validating, and ValidationChanged restarts it together with the timer.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using Dispatcher.Controls;
using Dispatcher.Controls.Base;
using Dispatcher.Controls.Buttons;
using Dispatcher.Controls.Commands;
using Dispatcher.Controls.Inputs;
using Dispatcher.Controls.Primitive;
using Dispatcher.Helpers;
using Dispatcher.Helpers.Router;
using Dispatcher.Xaml.PhoneNumberVerification.Base;
using Dispatcher.Xaml.PhoneNumberVerification.Models;
using Interfaces.UI.Interfaces;
using Newtonsoft.Json;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Validation;
using Utilities;
using System.Windows.Input;
using Dispatcher.Commands;
using Interfaces.DB.Enums;
using Interfaces.Language;
using Utilities.ExtensionHelpers;
using WindowCommands = Dispatcher.Commands.WindowCommands;

namespace Dispatcher.Xaml.PhoneNumberVerification
{
    /// <summary>
    /// Interaction logic for CallYourselfEnterCodePage.xaml
    /// </summary>
    public partial class CallYourselfEnterCodePage
    {
        #region Fields

        /// <summary>
        /// Assigned by InitTimer to the autocomplete timer control and null before that; every
        /// timer call in the class goes through this field.
        /// </summary>
        private TimerButton RecallTimer;
        private System.Windows.Controls.TextBlock TimerMessage;
        private MessagePoller _messagePoller;
        private System.Timers.Timer _autoCompleteDelayTimer;
        /// <summary>
        /// Remaining recall budget, set to IvrRecallAmount - 1 in OnInitialized and decremented in
        /// ValidationChanged after each recall.
        /// </summary>
        private int _numberOfSMSSendingAttempts;
        /// <summary>
        /// These static caches are filled on first read and kept for the rest of the process,
        /// shared by every page instance, so later kiosk property changes are not picked up.
        /// </summary>
        private static int? _ivrRecallAmount;
        private static int? _currentTimeout;
        private static int? _autoCompleteDelay;
        private static bool? _useAutoComplete;
        private static IList<PhoneToDispaly> _phonesToDispaly;

        #endregion

        private readonly ILanguageContext languageContext = DependencyManager.Resolve<ILanguageContext>();

        public override string PageArea => "PhoneNumberVerification";
        #region Properties

        public ICommand CallCommand { get; set; }
        public ICommand BackCommand { get; set; }
        public ICommand NextCommand { get; set; }

        /// <summary>
        /// A missing or unparsable value gives 1, which leaves no recall budget.
        /// </summary>
        protected int IvrRecallAmount => 
            _ivrRecallAmount ??
            (_ivrRecallAmount = !int.TryParse(KioskData.GetKioskProperty(KioskPropertyKeys.IvrRecallAmount), out int result) ? 
                1 : 
                result).Value;

        /// <summary>
        /// Falls back to 70 when the property is missing or unparsable, or when KioskData is null.
        /// </summary>
        public int CurrentTimeout => 
            _currentTimeout ??
            (_currentTimeout = !int.TryParse(KioskData?.GetKioskProperty(KioskPropertyKeys.CallConfirmationPeriod), out int result) ?
                70 : 
                result).Value;

        /// <summary>
        /// Used as the System.Timers.Timer interval, so it is in milliseconds; 0, the default for a
        /// missing value, makes Next run at once.
        /// </summary>
        protected int AutoCompleteDelay =>
            _autoCompleteDelay ?? (_autoCompleteDelay = KioskData?.GetKioskProperty(KioskPropertyKeys.AutoCompleteDelay).GetValueOrDefault<int>(0)).Value;
        
        /// <summary>
        /// Only the exact string "1" turns auto-complete on.
        /// </summary>
        public bool UseAutoComplete => 
            _useAutoComplete ??
            (_useAutoComplete = KioskData?.GetKioskProperty(KioskPropertyKeys.AutoCompletePhoneVerificationCode) == "1").Value;

        public IList<PhoneToDispaly> PhonesToDispaly
        {
            get
            {
                if (_phonesToDispaly != null)
                {
                    return _phonesToDispaly;
                }
                // An empty or missing setting caches an empty list; if deserialization throws, the
                // error is logged, the field stays null, null is returned and the next read tries
                // again.
                var data = KioskData?.GetKioskProperty(KioskPropertyKeys.PhonesToDispaly);
                if (string.IsNullOrEmpty(data))
                    _phonesToDispaly = new List<PhoneToDispaly>();
                else
                {
                    try
                    {
                        _phonesToDispaly = JsonConvert.DeserializeObject<List<PhoneToDispaly>>(data);
                    }
                    catch (Exception e)
                    {
                        Logger.Error(e);
                    }
                }
                return _phonesToDispaly;
            }
        }

        #endregion

        #region Init

        public CallYourselfEnterCodePage()
        {
            InitializeComponent();
        }

        protected override void OnInitialized(EventArgs e)
        {
            SetInputMask();
            // InitTimer must run before the HalfTimePassed and TimePassed subscriptions below,
            // because it assigns RecallTimer.
            InitTimer();
            // Example: IvrRecallAmount 3 gives a budget of 2 and enables AllowRecall; the default
            // 1 gives 0 and disables it.
            _numberOfSMSSendingAttempts = IvrRecallAmount - 1;
            AllowRecall = IvrRecallAmount > 1;
            base.OnInitialized(e);
            CallCommand = new RelayCommand(CallCommandExecute);
            BackCommand = new RelayCommand(BackCommandExecute);
            NextCommand = new RelayCommand(NextCommandExecute);
            RecallTimer.HalfTimePassed += RecallTimer_HalfTimePassed;
            RecallTimer.TimePassed += RecallTimer_TimePassed;
            Unloaded += CallYourselfEnterCodePage_Unloaded;
            // The commands are assigned only at this point, so these notifications let existing
            // bindings pick them up.
            NotifyPropertyChanged(nameof(CallCommand));
            NotifyPropertyChanged(nameof(BackCommand));
            NotifyPropertyChanged(nameof(NextCommand));
            _messagePoller = new MessagePoller();
            ClientService.Variables.RemoveVariable("use_сall_yourself_method");
            GlobalVariables.SetValue("CallYourselfUsed", "1");
        }

        #endregion

        /// <summary>
        /// At expiry, the first branch is taken when NumberOfAttempts has reached
        /// SendSMSAfterAttempt and the recall button is off. A user who agreed to the call, or any
        /// user when SendSMSIfDisagreeWithCall is set, gets the no-call popup after the session
        /// timer restarts, and closing it stops polling. Everyone else gets the resend-limit popup.
        /// Below the threshold, or while recall is enabled, the choose-method popup is shown
        /// instead.
        /// </summary>
        private void RecallTimer_TimePassed(object sender, EventArgs e)
        {
            if (NumberOfAttempts >= SendSMSAfterAttempt && !ReCallButtonEnabled)
            {
                if (IsAgreeWithCall || (!IsAgreeWithCall && SendSMSIfDisagreeWithCall))
                {
                    Utilities.Run.OnUiThread(this, () =>
                    {
                        Helpers.UIDispatcher.StartTimer(Timeout);
                        UIDispatcher.ShowNoCallIsReceivedPopup(30, true, () => _messagePoller.StopPoll());
                    });
                }
                else
                {
                    Utilities.Run.OnUiThread(this, () =>
                    {
                        UIDispatcher.ShowWelvitoResendLimitPopup(15, true);
                    });
                }
            }
            else
            {
                Utilities.Run.OnUiThread(this, ShowChooseMethodPopup);
            }
        }
        private bool _recallButtonEnabled;
        public bool ReCallButtonEnabled
        {
            get => _recallButtonEnabled;
            set
            {
                if (_recallButtonEnabled == value) return;
                _recallButtonEnabled = value;
                NotifyPropertyChanged(nameof(ReCallButtonEnabled));
            }
        }
        private bool _allowRecall;
        public bool AllowRecall
        {
            get => _allowRecall;
            set
            {
                if (_allowRecall == value) return;
                _allowRecall = value;
                NotifyPropertyChanged(nameof(AllowRecall));
            }
        }

        #region Validation

        protected override bool ValidationFailedInternal(ValidationParam parameters)
        {
            // The entered code is cleared on every failure path, so the user types the whole code
            // again.
            Utilities.Run.OnUiThread(null, () => NumPad?.AttachedControl?.ClearAll());

            if (UIDispatcher.HandleValidationErrorCode())
            {
                return true;
            }

            // PopValueFor reads and removes the message, so it is shown once.
            if (ClientServiceManager.CurrentItem.HasNotNullVariable(VariableKeys.ValidateMessage))
            {
                UIDispatcher.ShowInfoMessageBoxWithTryTranslate(ClientServiceManager.CurrentItem.Variables.PopValueFor<string>(VariableKeys.ValidateMessage));
                return true;
            }

            // Message 2608 covers the case where no stored message exists; base handling runs only
            // when none of the checks above match.
            if (string.IsNullOrEmpty(ClientServiceManager.CurrentItem.Variables.ValueFor<string>(VariableKeys.ValidateMessage)))
            {
                UIDispatcher.ShowInfoMessageBox(2608);
                return true;
            }

            return base.ValidationFailedInternal(parameters);
        }

        protected override void ValidationError(ValidationParam parameters)
        {
            Utilities.Run.OnUiThread(null, () => NumPad?.AttachedControl?.ClearAll());
            UIDispatcher.ShowInfoMessageBox(2608);
        }

        protected override void ValidationCompleteInternal(ValidationParam parameters)
        {
            ClientService.Variables.RemoveVariable("use_сall_yourself_method");
            // A confirmed ValidateAccount and the final else branch both go to the next page for
            // the payment method, skip this page's area in history and then drop all verification
            // areas. Code generation opens the SMS confirm page. A recall, or a call validation
            // with the client confirmed, keeps this page open.
            if (ClientService.Variables.ValueFor<string>(VariableKeys.ClientConfirmed) == "1" && parameters.RequestType == "ValidateAccount")
            {
                RouterFactory.GetRouter(Context.ModuleContext.ClientServiceContext.PayMethod).LoadNextPage
                    (UIDispatcher.GetLastPageHistoryWithSkipAreas(PageArea));
                UIDispatcher.RemovePageHistoryAreas(Controls.Areas.VerificationsAreas);
            }
            else if (parameters.RequestType == "generate_welvito_code_ft")
            {
                UIDispatcher.LoadFinTelNumberSmsConfirmAfterCallPage();
            }
            else if (parameters.RequestType == "confirm_ft_recall" ||
                    (ClientService.Variables.ValueFor<string>(VariableKeys.ClientConfirmed) == "1" && parameters.RequestType == "validate_welvito_code_ft_call"))
            {
                // No navigation happens here; for a recall, ValidationChanged restarts the timer
                // and polling.
                return;
            }
            else
            {
                RouterFactory.GetRouter(Context.ModuleContext.ClientServiceContext.PayMethod).LoadNextPage
                    (UIDispatcher.GetLastPageHistoryWithSkipAreas(PageArea));
                UIDispatcher.RemovePageHistoryAreas(Controls.Areas.VerificationsAreas);
            }
        }

        #endregion

        protected override void InputСompleted()
        {
            base.InputСompleted();
            UIDispatcher.StartTimer(Timeout);
            // With auto-complete on, a zero delay validates at once; otherwise the delay timer
            // calls Next later, and only if the code is still complete by then.
            if (UseAutoComplete)
            {
                if (AutoCompleteDelay == 0)
                {
                    NextCommandExecute(null);
                }
                else
                {
                    StartAutoCompleteDelayTimer();
                }
            }           
        }

        protected override void InputСompletedChanged()
        {
            // Cancels a pending auto-complete whenever the completed state changes, so editing the
            // code during the delay drops the scheduled Next.
            _autoCompleteDelayTimer?.Stop();            
        }

        public override void ValidationChanged(ValidationResult result)
        {
            base.ValidationChanged(result);
            // Neither an WELVITO generation nor a confirmed success restarts the timer or polling,
            // because the page is about to be replaced.
            if (result.Parameters?.RequestType == "generate_welvito_code_ft" || 
                (result.Status == ValidationStatus.Success && ClientService.Variables.ValueFor<string>(VariableKeys.ClientConfirmed) == "1"))
            {
                return;
            }

            // Worked budget: with IvrRecallAmount 3 the counter starts at 2. The first recall
            // lowers it to 1 and restarts the timer with true. The second finds 1, swaps in the
            // wait-for-call text (key 2639 with a default string) and restarts with false. A
            // starting value of 0 also takes the second branch.
            if (result.Parameters?.RequestType == "confirm_ft_recall")
            {
                if (_numberOfSMSSendingAttempts > 1)
                {
                    _numberOfSMSSendingAttempts--;
                    RecallTimer.StartTimer(true);
                }
                else if (_numberOfSMSSendingAttempts <= 1)
                {
                    TimerMessage.Text = languageContext.Translate(2639.ToString(), "Очікуйте дзвінок протягом:");
                    RecallTimer.StartTimer(false);
                }
            }
            else
            {
                // Results of other requests, such as the code check, call ContinueTimer instead of
                // starting a new timer period.
                RecallTimer.ContinueTimer();
            }

            // Polling, which Call, Next and recall stop before validating, restarts for every
            // result that did not return early above.
            _messagePoller.StartPoll();
        }

        private void CallYourselfEnterCodePage_Unloaded(object sender, RoutedEventArgs e)
        {
            RecallTimer.HalfTimePassed -= RecallTimer_HalfTimePassed;
            RecallTimer.TimePassed -= RecallTimer_TimePassed;
            Unloaded -= CallYourselfEnterCodePage_Unloaded;
            _messagePoller?.Dispose();
            _messagePoller = null;
            // Elapsed is unhooked before disposal so a later elapse does not reach
            // NextCommandExecute, which uses _messagePoller without a null check after it was set
            // to null above.
            if (_autoCompleteDelayTimer != null)
            {
                _autoCompleteDelayTimer.Elapsed -= AutoCompleteDelayTimer_Elapsed;
            }
            
            _autoCompleteDelayTimer?.Dispose();
            _autoCompleteDelayTimer = null;
            ClientService.Variables.RemoveVariable("use_сall_yourself_method");
        }

        private void RecallTimer_HalfTimePassed(object sender, EventArgs e)
        {
            // No reminder is shown once Next is enabled; otherwise the popup receives half of
            // CurrentTimeout, 35 with the default of 70.
            if (NextButtonEnabled)
            {
                return;
            }

            Helpers.UIDispatcher.ShowStillWaitingForCallPopup(CurrentTimeout / 2);
        }

        #region Other Methods

        private void SetInputMask()
        {
            // With setting "1", the older single Code input is shown and the numpad is attached to
            // it; otherwise Code4 receives the same mask properties and NumPad is not reassigned
            // here.
            if (KioskData.GetKioskProperty(KioskPropertyKeys.UseOldPhoneVerificationCode) == "1")
            {
                Code4.Visibility = Visibility.Collapsed;
                Code.Visibility = Visibility.Visible;
                Code.DisplayPattern = KioskData.GetKioskProperty(KioskPropertyKeys.WelvitoCodeDisplayPattern);
                Code.FullMask = KioskData.GetKioskProperty(KioskPropertyKeys.WelvitoCodeFullMask);
                Code.CompleteMask = KioskData.GetKioskProperty(KioskPropertyKeys.WelvitoCodeCompleteMask);
                Code.ProcessMask = KioskData.GetKioskProperty(KioskPropertyKeys.WelvitoCodeProcessMask);
                Code.CueText = KioskData.GetKioskProperty(KioskPropertyKeys.WelvitoCodeCueText);
                NumPad.AttachedControl = Code;
            }
            else
            {
                Code.Visibility = Visibility.Collapsed;
                Code4.DisplayPattern = KioskData.GetKioskProperty(KioskPropertyKeys.WelvitoCodeDisplayPattern);
                Code4.FullMask = KioskData.GetKioskProperty(KioskPropertyKeys.WelvitoCodeFullMask);
                Code4.CompleteMask = KioskData.GetKioskProperty(KioskPropertyKeys.WelvitoCodeCompleteMask);
                Code4.ProcessMask = KioskData.GetKioskProperty(KioskPropertyKeys.WelvitoCodeProcessMask);
            }
        }

        private void InitTimer()
        {
            // Only the autocomplete variants of the timer and message controls are used; the flag
            // passed to StartTimer follows the same rule as AllowRecall.
            RecallTimer = RecallTimerAutocomplete;
            TimerMessage = TimerMessageAutocomplete;
            RecallTimer.StartTimer(IvrRecallAmount > 1);
        }

        private void StartAutoCompleteDelayTimer()
        {
            // One timer is reused: stopping and restarting begins a fresh full delay, and
            // AutoReset false makes each start fire only once. The interval is fixed at creation,
            // which matches the cached AutoCompleteDelay.
            _autoCompleteDelayTimer?.Stop();

            if (_autoCompleteDelayTimer == null)
            {
                _autoCompleteDelayTimer = new System.Timers.Timer(AutoCompleteDelay) { AutoReset = false};
                _autoCompleteDelayTimer.Elapsed += AutoCompleteDelayTimer_Elapsed;
            }

            _autoCompleteDelayTimer.Start();
        }

        private void AutoCompleteDelayTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so the work moves to the
            // UI thread; NextButtonEnabled is checked again because the input may have changed
            // during the delay.
            Run.OnUiThread(this, () =>
            {
                if (NextButtonEnabled)
                {
                    NextCommandExecute(null);
                }
            });
        }

        #endregion

        #region Commands Methods

        private void CallCommandExecute(object value)
        {
            // Same steps as RecallInternal: the recall button stays disabled, and
            // ValidationChanged restarts polling and the recall timer when the result arrives.
            _messagePoller.StopPoll();
            UIDispatcher.StartTimer(Timeout);
            ClientService.Variables.SetValue("used_ivr_code_enter", "1", VariableType.Boolean);
            RequisitesValidator.BeginValidate(new ValidationParam("confirm_ft_recall"));
            ReCallButtonEnabled = false;
        }

        private void BackCommandExecute(object value)
        {
            UserVariables.Remove("welvito_code_ft");
            WindowCommands.LoadPreviousPage.Execute(value);
        }

        private void NextCommandExecute(object value)
        {
            // Polling and the recall timer stop first, so no expiry or half-time popup appears
            // while the code is being validated.
            _messagePoller.StopPoll();
            RecallTimer.StopTimer();
            ClientService.Variables.SetValue("used_ivr_code_enter", "1", VariableType.Boolean);
            RequisitesValidator.BeginValidate(new ValidationParam("validate_welvito_code_ft_call") { DoNotCloseValidationScreen = true });
        }

        private void RecallInternal()
        {
            _messagePoller.StopPoll();
            UIDispatcher.StartTimer(Timeout);
            ClientService.Variables.SetValue("used_ivr_code_enter", "1", VariableType.Boolean);
            RequisitesValidator.BeginValidate(new ValidationParam("confirm_ft_recall"));
            ReCallButtonEnabled = false;
        }

        #endregion

        #region Overrides Methods

        /// <summary>
        /// All three method choices send the same confirm_ft_recall request as the call command.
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

        #endregion
    }
}
