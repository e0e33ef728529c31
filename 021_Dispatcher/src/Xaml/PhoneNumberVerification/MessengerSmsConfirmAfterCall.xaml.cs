/*
 * A kiosk page where the customer types a confirmation code and submits it for validation under
 * the request "validate_welvito_code_ft". On initialization it picks one of two code inputs from
 * the kiosk's use_unit_input setting and chooses one of two recall timers, depending on whether
 * autocomplete is on. It also starts a message poller and sets client variables that mark telegram
 * as the code sender. The recall timer's half-time event may show a still-waiting popup, and its
 * full-time event decides between a no-call popup, a resend-limit popup or the method-choice
 * popup. Submitting stops the poller and the timer, and a validation change resumes both.
 * Unloading detaches the handlers and disposes the poller and the autocomplete timer.
 */
using Dispatcher.Commands;
using Dispatcher.Context;
using Dispatcher.Controls;
using static Dispatcher.Controls.Areas;
using Dispatcher.Controls.Buttons;
using Dispatcher.Controls.Commands;
using Dispatcher.Controls.Inputs;
using Dispatcher.Controls.Keyboards;
using Dispatcher.Helpers;
using Dispatcher.Helpers.Router;
using Dispatcher.Xaml.PhoneNumberVerification.Base;
using Dispatcher.Xaml.PhoneNumberVerification.Models;
using Interfaces.DB;
using Interfaces.DB.Enums;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Client;
using Garvifen.BusinessObjects.KioskApi.Contracts.Requests.ClientIdentification;
using Garvifen.BusinessObjects.Validation;
using System;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Utilities;
using Utilities.ExtensionHelpers;
using ValidationResult = Garvifen.BusinessObjects.Validation.ValidationResult;

namespace Dispatcher.Xaml.PhoneNumberVerification
{
    public partial class MessengerSmsConfirmAfterCall : ClientIdentificationEnterPage
    {
        private readonly Interfaces.Language.ILanguageContext languageContext = DependencyManager.Resolve<Interfaces.Language.ILanguageContext>();

        /// <summary>
        /// Created in OnInitialized, stopped on submit or when a method is chosen, restarted by
        /// ValidationChanged, and disposed and set to null when the page unloads.
        /// </summary>
        private MessagePoller _messagePoller;

        public override string PageArea => "PhoneNumberVerification";

        public ICommand BackCommand { get; set; }
        public ICommand NextCommand { get; set; }
        public ICommand CallCommand { get; set; }

        /// <summary>
        /// Assigned in InitTimer to one of the two timer buttons declared in XAML; it must be set
        /// before OnInitialized attaches its HalfTimePassed and TimePassed handlers.
        /// </summary>
        private TimerButton RecallTimer;

        /// <summary>
        /// One-shot timer created on first use and reused for later completed inputs until the page
        /// unloads.
        /// </summary>
        private Timer _autoCompleteDelayTimer;

        /// <summary>
        /// Static, so the first parsed value is shared by every instance of this page for the life
        /// of the process.
        /// </summary>
        private static int? _currentTimeout;

        /// <summary>
        /// Reads messengercoderepeat once; if it does not parse as an int, 120 is used, e.g. "abc"
        /// gives 120. Half of it, 60 in that case, is how long the still-waiting popup stays up.
        /// </summary>
        public int CurrentTimeout =>
            _currentTimeout ?? (_currentTimeout = int.TryParse(KioskData.GetKioskProperty(KioskPropertyKeys.messengercoderepeat), out var repeat) ? repeat : 120).Value;

        /// <summary>
        /// Если на киоске эистует значение и оно равно 1, тогда после ввода кода, происходит автоматический переход на страницу подтверждения (validation)
        /// </summary>
        private static bool? _useAutoComplete;

        /// <summary>
        /// Static cache; only the exact string "1" enables autocomplete, and a null KioskData
        /// compares as null and caches false.
        /// </summary>
        public bool UseAutoComplete => _useAutoComplete ??= KioskData?.GetKioskProperty(KioskPropertyKeys.input_code_autocomplete) == "1";

        /// <summary>
        /// Задержка перед автоматическим переходом на страницу подтверждения
        /// </summary>
        private int? _autoCompleteDelay;

        /// <summary>
        /// Per-instance cache with 0 as the requested default. Zero means InputСompleted submits at
        /// once; any other value becomes the System.Timers.Timer interval in milliseconds.
        /// </summary>
        protected int AutoCompleteDelay => _autoCompleteDelay ??= (int)KioskData?.GetKioskProperty(KioskPropertyKeys.input_code_autocomplete_timeout).GetValueOrDefault<int>(0);

        private bool _callButtonEnabled;

        public bool CallButtonEnabled
        {
            get => _callButtonEnabled;
            set
            {
                // Notifies bindings only on an actual change; RecallTimer_TimePassed reads this
                // flag when deciding which popup to show.
                if (_callButtonEnabled == value) return;

                _callButtonEnabled = value;
                NotifyPropertyChanged(nameof(CallButtonEnabled));
            }
        }

        public MessengerSmsConfirmAfterCall()
        {
            // Commands are assigned before InitializeComponent because these properties raise no
            // change notification, so XAML bindings must find them already set.
            BackCommand = new RelayCommand(BackCommandExecute);
            NextCommand = new RelayCommand(NextCommandExecute);
            CallCommand = new RelayCommand(CallCommandExecute);
            InitializeComponent();
        }

        public override void ValidationChanged(ValidationResult result)
        {
            // After the base handler runs, polling and the recall countdown resume, since
            // NextCommandExecute stopped both before validating.
            base.ValidationChanged(result);
            _messagePoller.StartPoll();
            RecallTimer.ContinueTimer();
        }

        protected override void OnInitialized(EventArgs e)
        {
            // Input setup and timer selection run before base initialization, and RecallTimer must
            // exist before the event subscriptions below.
            SetInputMask();
            InitTimer();
            base.OnInitialized(e);
            RecallTimer.HalfTimePassed += RecallTimer_HalfTimePassed;
            RecallTimer.TimePassed += RecallTimer_TimePassed;
            Unloaded += SmsConfirmAfterCallUnloaded;

            _messagePoller = new MessagePoller();
            // Clears flags left by earlier flows before marking this flow as telegram-based
            // through CodeSender and TelegramCnsUsed.
            ClientService.Variables.RemoveVariable("use_telegram_code_enter");
            ClientService.Variables.RemoveVariable("use_sms_for_payment_confirm");
            ClientServiceManager.GlobalVariables.SetValue("CodeSender", CodeSender.telegram);
            GlobalVariables.SetValue("TelegramCnsUsed", "1");
        }

        private void SmsConfirmAfterCallUnloaded(object sender, RoutedEventArgs e)
        {
            // Undoes every subscription made in OnInitialized, including this handler itself.
            RecallTimer.HalfTimePassed -= RecallTimer_HalfTimePassed;
            RecallTimer.TimePassed -= RecallTimer_TimePassed;
            Unloaded -= SmsConfirmAfterCallUnloaded;
            _messagePoller?.Dispose();
            _messagePoller = null;

            if (_autoCompleteDelayTimer != null)
            {
                // The Elapsed handler is detached before Dispose so the handler is not kept
                // attached to the disposed timer.
                _autoCompleteDelayTimer.Elapsed -= AutoCompleteDelayTimer_Elapsed;
            }
            _autoCompleteDelayTimer?.Dispose();
            _autoCompleteDelayTimer = null;
        }


        private void SetInputMask()
        {
            // With "1", the single Code input is shown, gets the four masks plus cue text, and is
            // bound to the keypad. Otherwise Code is hidden and Code4 gets the same four masks,
            // without a keypad attachment here.
            if (KioskData.GetKioskProperty(KioskPropertyKeys.use_unit_input) == "1")
            {
                Code4.Visibility = Visibility.Collapsed;
                Code.Visibility = Visibility.Visible;
                Code.DisplayPattern = KioskData.GetKioskProperty(KioskPropertyKeys.code_display_pattern);
                Code.FullMask = KioskData.GetKioskProperty(KioskPropertyKeys.code_full_mask);
                Code.CompleteMask = KioskData.GetKioskProperty(KioskPropertyKeys.code_complete_mask);
                Code.ProcessMask = KioskData.GetKioskProperty(KioskPropertyKeys.code_process_mask);
                Code.CueText = KioskData.GetKioskProperty(KioskPropertyKeys.input_mask);
                NumPad.AttachedControl = Code;
            }
            else
            {
                Code.Visibility = Visibility.Collapsed;
                Code4.DisplayPattern = KioskData.GetKioskProperty(KioskPropertyKeys.code_display_pattern);
                Code4.FullMask = KioskData.GetKioskProperty(KioskPropertyKeys.code_full_mask);
                Code4.CompleteMask = KioskData.GetKioskProperty(KioskPropertyKeys.code_complete_mask);
                Code4.ProcessMask = KioskData.GetKioskProperty(KioskPropertyKeys.code_process_mask);
            }
        }

        private void BackCommandExecute(object value)
        {
            // Drops the stored code variable before the previous page is loaded.
            UserVariables.Remove("welvito_code_ft");
            WindowCommands.UpdateCnsAndLoadPreviousPage.Execute(value);
        }

        private void NextCommandExecute(object value)
        {
            _messagePoller.StopPoll();
            RecallTimer.StopTimer();
            // Poller and timer are stopped first so no popup or poll result arrives during
            // validation, and DoNotCloseValidationScreen keeps the validation screen open.
            RequisitesValidator.BeginValidate(new ValidationParam("validate_welvito_code_ft") { DoNotCloseValidationScreen = true });
        }


        private void CallCommandExecute(object value)
        {
            // Without a FinTelNumberEntered value there is nothing to call, so the button behaves
            // like Back.
            if (Variables.HasNotNullVariable("FinTelNumberEntered"))
            {
                CallCommandInternal();
            }
            else
            {
                BackCommandExecute(value);
            }
        }

        private void CallCommandInternal()
        {
            // Reuses the expiry handler with null arguments, so a manual press takes the same
            // decision path as the countdown running out.
            RecallTimer_TimePassed(null, null);
        }

        protected override void InputСompleted()
        {
            base.InputСompleted();
            // Restarts the page idle timer on every completed input.
            UIDispatcher.StartTimer(Timeout);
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

        /// <summary>
        /// Any change to a completed input cancels a pending autocomplete, so the delay timer
        /// cannot submit a code that was edited after it started.
        /// </summary>
        protected override void InputСompletedChanged()
        {
            _autoCompleteDelayTimer?.Stop();
        }

        protected override bool ValidationFailedInternal(ValidationParam parameters)
        {
            // With autocomplete on, the entered code is cleared on the UI thread so the customer
            // can retype it.
            Run.OnUiThread(null, () =>
            {
                if (UseAutoComplete)
                {
                    NumPad?.AttachedControl?.ClearAll();
                }
            });

            // The checks run in order: the shared error-code handler first, then a stored
            // validate_message, then message 2608 when no message text is stored, and the base
            // handler only if none of these apply.
            if (UIDispatcher.HandleValidationErrorCode())
            {
                return true;
            }

            if (ClientServiceManager.CurrentItem.HasNotNullVariable("validate_message"))
            {
                UIDispatcher.ShowInfoMessageBoxWithTryTranslate(ClientServiceManager.CurrentItem.Variables.PopValueFor<string>("validate_message"), 30, true);
                return true;
            }

            if (string.IsNullOrEmpty(ClientServiceManager.CurrentItem.Variables.ValueFor<string>("validate_message")))
            {
                UIDispatcher.ShowInfoMessageBox(2608, 30, true);
                return true;
            }

            return base.ValidationFailedInternal(parameters);
        }

        protected override void ValidationError(ValidationParam parameters)
        {
            // Same clearing as on a failed validation, after which message 2608 is always shown
            // for 30.
            Run.OnUiThread(null, () =>
            {
                if (UseAutoComplete)
                {
                    NumPad?.AttachedControl?.ClearAll();
                }
            });
            UIDispatcher.ShowInfoMessageBox(2608, 30, true);
        }

        protected override void ValidationCompleteInternal(ValidationParam parameters)
        {
            ClientService.Variables.RemoveVariable("use_sms_for_payment_confirm");
            // A confirmed client on ValidateAccount goes to the next page chosen by the pay-method
            // router, starting from the last history page outside this area, and then the
            // verification areas are removed from history.
            if (ClientService.Variables.ValueFor<string>("client_confirmed") == "1" && parameters.RequestType == "ValidateAccount")
            {
                RouterFactory.GetRouter(ClientServiceContext.PayMethod)
                    .LoadNextPage(UIDispatcher.GetLastPageHistoryWithSkipAreas(PageArea));

                UIDispatcher.RemovePageHistoryAreas(VerificationsAreas);
                return;
            }
            // A resend, or an WELVITO check for an already confirmed client, keeps the customer on
            // this page.
            if (parameters.RequestType == "resend_generate_welvito_code_ft" || (ClientService.Variables.ValueFor<string>("client_confirmed") == "1" && parameters.RequestType == "validate_welvito_code_ft"))
            {
                return;
            }
            // Every other request type ends here, e.g. "confirm_ft_recall" from SelectMethod, or
            // "validate_welvito_code_ft" when client_confirmed is not "1".
            RouterFactory.GetRouter(ClientServiceContext.PayMethod)
                .LoadNextPage(UIDispatcher.GetLastPageHistoryWithSkipAreas(PageArea));

            UIDispatcher.RemovePageHistoryAreas(VerificationsAreas);
        }

        private void StartAutoCompleteDelayTimer()
        {
            // Stopping first makes a repeated completion restart the full delay. The interval is
            // fixed when the timer is created, and AutoReset false makes it fire once per Start.
            _autoCompleteDelayTimer?.Stop();

            if (_autoCompleteDelayTimer == null)
            {
                _autoCompleteDelayTimer = new Timer(AutoCompleteDelay) { AutoReset = false };
                _autoCompleteDelayTimer.Elapsed += AutoCompleteDelayTimer_Elapsed;
            }

            _autoCompleteDelayTimer.Start();
        }

        private void AutoCompleteDelayTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Elapsed runs on a timer thread, so the work moves to the UI thread, and
            // NextButtonEnabled is checked again there because the input may have changed during
            // the delay.
            Run.OnUiThread(this, () =>
            {
                if (NextButtonEnabled)
                {
                    NextCommandExecute(null);
                }
            });
        }

        private void InitTimer()
        {
            RecallTimer = UseAutoComplete ? RecallTimerAutocomplete : RecallTimerNextButton;
            RecallTimer.StartTimer(true);
        }

        private void RecallTimer_TimePassed(object sender, EventArgs e)
        {
            var numberOfAttempts = NumberOfAttempts;
            var sendSmsAfterAttempt = SendSMSAfterAttempt;

            // Example: NumberOfAttempts 2 and SendSMSAfterAttempt 3 gives 2 < 3, so the
            // choose-method popup is shown. At 3 or more with the call button disabled, one of the
            // other two popups is shown instead.
            if (numberOfAttempts >= sendSmsAfterAttempt && !CallButtonEnabled)
            {
                // Shows the no-call popup when the customer agreed to a call, or disagreed but
                // SendSMSIfDisagreeWithCall is set; otherwise the resend-limit popup is shown for
                // 15.
                if (IsAgreeWithCall || !IsAgreeWithCall && SendSMSIfDisagreeWithCall)
                {
                    Run.OnUiThread(this, () =>
                    {
                        UIDispatcher.StartTimer(Timeout);

                        UIDispatcher.ShowNoCallIsReceivedPopup(30, true, () =>
                        {
                            // Closing the no-call popup stops polling for the incoming message.
                            _messagePoller.StopPoll();
                        });
                    });
                }
                else
                {
                    UIDispatcher.ShowWelvitoResendLimitPopup(15, true);
                }
            }
            else
            {
                ShowChooseMethodPopup();
            }
        }

        private void RecallTimer_HalfTimePassed(object sender, EventArgs e)
        {
            // No reminder is shown once the code is complete enough to submit.
            if (NextButtonEnabled)
            {
                return;
            }

            UIDispatcher.ShowStillWaitingForCallPopup(CurrentTimeout / 2, true, textId: 2888, defaultText: "Ще очікуєте код з Telegram?");
        }

        protected override void SendTelegramCode()
        {
            // The three method overrides all take the same path.
            SelectMethod();
        }

        protected override void CallMe()
        {
            SelectMethod();
        }

        protected override void CallYourself()
        {
            SelectMethod();
        }

        private void SelectMethod()
        {
            // Polling stops before the recall request is validated; ValidationCompleteInternal
            // routes its completion to the next page.
            _messagePoller.StopPoll();
            RequisitesValidator.BeginValidate(new ValidationParam("confirm_ft_recall"));
        }
    }
}
