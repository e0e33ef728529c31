/*
 * Page where the client types or confirms the phone number used for identity confirmation, then
 * starts a validation request and routes to the matching code-entry page. Kiosk properties, read
 * lazily and mostly cached, choose between a Telegram QR confirmation, a popup to pick the
 * confirmation method, or direct validation. The Next path runs WaitPoller, then
 * SendNumberInternal, which may open the method popup, then SendNumberInternalExecute, which
 * starts the validator. The validation result comes back through ValidationCompleteInternal or
 * ValidationFailedInternal. The fields _finTelNumber and _needToSaveFinTelNumberDuringBackCommand
 * decide whether a previously known number is written back to UserVariables on Back or Unloaded.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Dispatcher.Commands;
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Controls.Base;
using Dispatcher.Controls.Commands;
using Dispatcher.Controls.Inputs;
using Dispatcher.Helpers;
using Dispatcher.Helpers.Router;
using Dispatcher.Xaml.PhoneNumberVerification.Base;
using Dispatcher.Xaml.PhoneNumberVerification.Pollers;
using Interfaces.DB.Enums;
using Interfaces.RequisitesValidation;
using Garvifen.BusinessObjects.Client;
using Garvifen.BusinessObjects.Push;
using Garvifen.BusinessObjects.Validation;
using Utilities;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Xaml.PhoneNumberVerification
{
    public partial class PhoneEnter : ClientIdentificationEnterPage
    {
        /// <summary>
        /// True while a number known before this page was opened should be written back to
        /// UserVariables if the client leaves without completing a new one; it is cleared once a
        /// number is sent for validation or when DoNotSaveFinTelNumber is called.
        /// </summary>
        private volatile bool _needToSaveFinTelNumberDuringBackCommand;
        /// <summary>
        /// Created only in OnInitialized, and only when the QR is confirmed inline
        /// (UsePopupForTelegramBotCnsConfirm is 0); it is disposed by WaitPoller and on Unloaded.
        /// </summary>
        protected IBasePushPooller Poller;
        /// <summary>
        /// The static caches here and below are filled once and then shared by every instance of
        /// the page, so a changed kiosk property is not seen until the process restarts; the
        /// instance caches are re-read for each new page.
        /// </summary>
        private static bool? _disableNextButtonMessage;
        private bool? _disableTelegramBotCnsConfirm;
        private static string _telegramBotCnsConfirmQrUrl;
        private int? _usePopupForTelegramBotCnsConfirm;
        private bool? _useSelectCnsMethodPopup;
        private string _useSelectCnsMethodPopupValue;
        private static bool? _trySendTelegramCode;
        private string _qr;
        private string _finTelNumber;

        /// <summary>
        /// Hold the most recently assigned command across all instances of the page.
        /// </summary>
        private static ICommand _lastBackCommand;
        private static ICommand _lastNextCommand;

        public static readonly DependencyProperty BackCommandProperty = DependencyProperty.Register("BackCommand",
            typeof(ICommand), typeof(PhoneEnter), new PropertyMetadata(null, BaseContentControl.PropertyChangedCallback));

        public static readonly DependencyProperty NextCommandProperty = DependencyProperty.Register("NextCommand",
            typeof(ICommand), typeof(PhoneEnter), new PropertyMetadata(null, BaseContentControl.PropertyChangedCallback));

        public override string PageArea
        {
            get { return "PhoneNumberVerification"; }
        }

        public bool BackButtonEnabled
        {
            get
            {
                // HasVariable yields null when there is no manager or no current item, and in that
                // case Back stays enabled; it is disabled only when the check returns true.
                var val = ClientServiceManager?.CurrentItem?.HasVariable("IdentificationOfClientWithAnExceededLimit", "1");
                return val == null || !val.GetValueOrDefault();
            }
        }

        public bool DisableNextButtonMessage
        {
            get
            {
                if (_disableNextButtonMessage.HasValue)
                    return _disableNextButtonMessage.Value;
                _disableNextButtonMessage = KioskData.GetKioskProperty(KioskPropertyKeys.DisableKioskNextPageButtonMessage) == "1";
                return _disableNextButtonMessage.Value;
            }
        }

        public bool DisableTelegramBotCnsConfirm
        {
            get
            {
                if (_disableTelegramBotCnsConfirm.HasValue)
                    return _disableTelegramBotCnsConfirm.Value;
                // Also forced to true when a CodeSender global variable exists or the
                // method-select popup is in use, so any one of the three conditions hides the
                // Telegram confirmation.
                _disableTelegramBotCnsConfirm = KioskData.GetKioskProperty(KioskPropertyKeys.DisableTelegramBotCnsConfirm) == "1" ||
                    ClientServiceManager.GlobalVariables.HasVariableName("CodeSender") ||
                    UseSelectCnsMethodPopup;
                return _disableTelegramBotCnsConfirm.Value;
            }
        }

        public string TelegramBotCnsConfirmQrUrl
        {
            get
            {
                if (!string.IsNullOrEmpty(_telegramBotCnsConfirmQrUrl))
                    return _telegramBotCnsConfirmQrUrl;
                // Cached only when non-empty; the fallback template has a {0} placeholder that
                // MakeQR fills with the client's CNS id.
                _telegramBotCnsConfirmQrUrl = KioskData.GetKioskProperty(KioskPropertyKeys.TelegramCnsConfirmUrl);
                if (string.IsNullOrEmpty(_telegramBotCnsConfirmQrUrl))
                    _telegramBotCnsConfirmQrUrl = "https://t.me/ExampleKioskBot?start=cnsId={0}";
                return _telegramBotCnsConfirmQrUrl;
            }
        }

        public int UsePopupForTelegramBotCnsConfirm
        {
            get
            {
                if (_usePopupForTelegramBotCnsConfirm.HasValue)
                    return _usePopupForTelegramBotCnsConfirm.Value;
                // 0 means inline QR with polling, 2 means request a QR through validation at
                // start, and any value above 0 also makes UseButtonForTelegramBotCnsConfirm true;
                // the default is 1.
                _usePopupForTelegramBotCnsConfirm = KioskData.GetKioskProperty(KioskPropertyKeys.UsePopupForTelegramBotCnsConfirm).GetValueOrDefault<int>(1);
                return _usePopupForTelegramBotCnsConfirm.Value;
            }
        }

        public bool UseSelectCnsMethodPopup
        {
            get
            {
                if (_useSelectCnsMethodPopup.HasValue)
                    return _useSelectCnsMethodPopup.Value;
                // A missing property makes this true, because null is not "0"; only an explicit
                // "0" turns the popup off.
                _useSelectCnsMethodPopup = UseSelectCnsMethodPopupValue != "0";
                return _useSelectCnsMethodPopup.Value;
            }
        }

        public string UseSelectCnsMethodPopupValue
        {
            get
            {
                // Only a non-empty value is cached, so a missing property is looked up again on
                // every read.
                if (!string.IsNullOrEmpty(_useSelectCnsMethodPopupValue))
                    return _useSelectCnsMethodPopupValue;
                _useSelectCnsMethodPopupValue = KioskData.GetKioskProperty(KioskPropertyKeys.UseSelectCnsMethodPopup);
                return _useSelectCnsMethodPopupValue;
            }
        }

        public bool TrySendTelegramCode
        {
            get
            {
                if (_trySendTelegramCode.HasValue)
                    return _trySendTelegramCode.Value;
                // Like UseSelectCnsMethodPopup, anything other than "0", including a missing
                // value, enables it.
                _trySendTelegramCode = KioskData.GetKioskProperty(KioskPropertyKeys.TrySendTelegramCode) != "0";
                return _trySendTelegramCode.Value;
            }
        }

        /// <summary>
        /// Not cached: the property is read each time; 5 is the default and is passed to
        /// TelegamQrPoller.
        /// </summary>
        public int ClientIentificationPollingInterval => KioskData.GetKioskProperty(KioskPropertyKeys.ClientIentificationPollingInterval).GetValueOrDefault<int>(5);

        public ICommand AgreeWithCallCommand { get; set; }

        public bool UseButtonForTelegramBotCnsConfirm => UsePopupForTelegramBotCnsConfirm > 0;

        public string Qr
        {
            get { return _qr; }
            set
            {
                _qr = value;
                NotifyPropertyChanged("Qr");
            }
        }

        public ICommand BackCommand
        {
            get => (ICommand) GetValue(BackCommandProperty);
            set
            {
                SetValue(BackCommandProperty, value);
                _lastBackCommand = value;
            }
        }

        public ICommand NextCommand
        {
            get => (ICommand) GetValue(NextCommandProperty);
            set
            {
                SetValue(NextCommandProperty, value);
                _lastNextCommand = value;
            }
        }

        public ICommand YesCommand { get; set; }

        public ICommand NoCommand { get; set; }

        public ICommand UseTelegram { get; set; }

        /// <summary>
        /// The commands are assigned before InitializeComponent so the XAML loaded there finds them
        /// already set; MakeQR comes after it because it writes the named QrCode element.
        /// </summary>
        public PhoneEnter()
        {
            InitAgreeWithCall();
			BackCommand = new RelayCommand(BackCommandExecute);
			NextCommand = new RelayCommand(SendNumber);
            YesCommand = new RelayCommand(YesCommandExecute);
            NoCommand = new RelayCommand(NoCommandExecute);
            UseTelegram = new RelayCommand(UseTelegramCommandExecute);
            InitializeComponent();
            Unloaded += PhoneEnterUnloaded;
            NotifyPropertyChanged("BackButtonEnabled");
            MakeQR();
        }

        public void DoNotSaveFinTelNumber()
        {
            _needToSaveFinTelNumberDuringBackCommand = false;
        }

        private void PhoneEnterUnloaded(object sender, RoutedEventArgs e)
        {
            // Restores the earlier number only when the client left with an incomplete entry and
            // the session is not in its default state, then unhooks itself and stops polling.
            if(_needToSaveFinTelNumberDuringBackCommand && !Phone.IsComplete && ! ModuleContext.ClientServiceManager.IsDefaultState)
            {
                UserVariables["fin_tel_number"] = _finTelNumber;
            }
            Unloaded -= PhoneEnterUnloaded;
            Poller?.Dispose();
        }

        protected override void OnInitialized(EventArgs e)
        {
            // Mode 0 starts a poller and mode 2 asks the validator for a QR right away; other
            // modes wait for the client to press the Telegram button.
            if (!DisableTelegramBotCnsConfirm && !UseSelectCnsMethodPopup)
            {
                if (UsePopupForTelegramBotCnsConfirm == 0)
                {
                    Poller = new TelegamQrPoller(ClientIentificationPollingInterval, ModuleContext.ConnectionManager.PollerServices);
                }
                else if (UsePopupForTelegramBotCnsConfirm == 2)
                {
                    DependencyManager.Resolve<IRequisitesValidator>()
                        .BeginValidate(new ValidationParam("generate_telegram_qr_code")
                        { DoNotCloseValidationScreen = true });
                }
            }
            Phone.Mask = KioskData.GetKioskProperty(KioskPropertyKeys.PhoneInputMask);
            Phone.Codes = KioskData.GetKioskProperty(KioskPropertyKeys.PhoneInputCodes);
            // Bound after the mask, so that a stored number is laid into the mask's places.
            Phone.SetBinding(PhoneInput.TextProperty, new Binding("UserVariables[fin_tel_number]") { Source = this, Mode = BindingMode.TwoWay });
            // Reads Phone.IsComplete, so it runs after the stored number has been bound into the
            // input.
            InitItsYourNumber();
            base.OnInitialized(e);
        }

        private void BackCommandExecute(object value)
        {
            // An incomplete entry is discarded, and the saved earlier number, if any, is put back
            // before returning to the previous page.
            if (!Phone.IsComplete)
                ClientServiceContext.UserVariables.Remove("fin_tel_number");
			if (_needToSaveFinTelNumberDuringBackCommand && !Phone.IsComplete)
				ClientServiceContext.UserVariables["fin_tel_number"] = _finTelNumber;
            WindowCommands.LoadPreviousPage.Execute(value);
        }

        private void SendNumber(object value)
        {
            WaitPoller(SendNumberInternal);
        }

        private void SendNumberInternal()
        {
            // The method popup opens when the popup is on and no method was forced, when the popup
            // is off and an attempt was already made, or when the client did not agree to a call
            // or the popup value is "2". Example: value "0", no attempts, call agreed gives false
            // on all three, so validation starts at once. The popup is skipped while a Telegram
            // code attempt is still pending.
            if ((UseSelectCnsMethodPopup && !ClientServiceManager.GlobalVariables.HasVariableName("ForceCnsMethodUsed")) ||
                (!UseSelectCnsMethodPopup && NumberOfAttempts > 0) ||
                !(IsAgreeWithCall && UseSelectCnsMethodPopupValue != "2"))
            {
                if (!NeedTrySendTelegramCode)
                {
                    Logger.Info("Відкриття вікна вибору метода підтвердження.");
                    UIDispatcher.ShowChooseConfirmMethodPopup(SendTelegramCode, CallMe, CloseSelect, CallYourself, true, 30, true, IsAgreeWithCall);
                    return;
                }
            }
            SendNumberInternalExecute();
        }

        private void SendNumberInternalExecute()
        {
            // Marks the number as entered so InitItsYourNumber does not clear the input on return,
            // and drops the save flag so Back and Unloaded stop restoring the older number.
            ModuleContext.ClientServiceContext.AllVariables["FinTelNumberEntered"] = true.ToString();
            _needToSaveFinTelNumberDuringBackCommand = false;
            DependencyManager.Resolve<IRequisitesValidator>()
                .BeginValidate(new ValidationParam(ValidationRequestType) { DoNotCloseValidationScreen = true });
        }

        /// <summary>
        /// The first send is a Telegram code attempt until the try_send_telegram_code global
        /// variable exists; after that it becomes a call confirmation.
        /// </summary>
        protected string ValidationRequestType => NeedTrySendTelegramCode ? "try_send_telegram_code" : "confirm_ft_call";

        protected bool NeedTrySendTelegramCode => TrySendTelegramCode && !GlobalVariables.HasVariableName("try_send_telegram_code");

        /// <summary>
        /// All three popup choices start the same validation; the request type comes from
        /// ValidationRequestType, not from which choice was made.
        /// </summary>
        protected override void SendTelegramCode()
        {
            SendNumberInternalExecute();
        }

        protected override void CallMe()
        {
            SendNumberInternalExecute();
        }

        protected override void CallYourself()
        {
            SendNumberInternalExecute();
        }

        private void CloseSelect()
        {
            UIDispatcher.CloseDialogWindow();
        }

        private void WaitPoller(Action action)
        {
            // With a live poller and the QR shown inline, the poller is disposed on a background
            // thread and the call waits for its poll to finish (the 20000 is passed to
            // WaitPollProcessEvent) before the action runs there; otherwise the action runs on the
            // calling thread.
            if(Poller?.Disposed == false
                && !DisableTelegramBotCnsConfirm
                && !UseButtonForTelegramBotCnsConfirm)
            {
                Run.OnBackgroundThread(() =>
				{
					UIDispatcher.ShowValidationWindow();
					Poller?.Dispose();
					Poller?.WaitPollProcessEvent(20000);
					action?.Invoke();
				});
            }
            else
            {
                action?.Invoke();
            }
        }

        private void YesCommandExecute(object value)
        {
            // The client accepted the number shown, so the remembered number becomes the entered
            // value before sending.
            WaitPoller(delegate
            {
                UserVariables["fin_tel_number"] = _finTelNumber;
                SendNumberInternal();
            });
        }

        private void NoCommandExecute(object value)
        {
            // Hides the confirm-this-number buttons and shows the message instead, leaving the
            // client to type a number.
            ItsYourNumberMessage.Visibility = Visibility.Visible;
            ItsYourNumberAction.Visibility = Visibility.Collapsed;
        }

        private void UseTelegramCommandExecute(object value)
        {
            Logger.Info("Клієнт обрав пройти ідентифікацію в Телеграм, отримуємо QR код.");
            DependencyManager.Resolve<IRequisitesValidator>()
                .BeginValidate(new ValidationParam("generate_telegram_qr_code")
                { DoNotCloseValidationScreen = true });
        }

        private void InitItsYourNumber()
        {
            // Marks whether a number was already held in UserVariables, which Back and Unloaded
            // may later restore.
            _needToSaveFinTelNumberDuringBackCommand = UserVariables.HasNotNullVariable("fin_tel_number");

            if (_needToSaveFinTelNumberDuringBackCommand && ClientServiceContext.IsClientConfirmed)
            {
                _finTelNumber = ClientService.Variables.ValueFor<string>("fin_tel_number");
            }
            else if (!Variables.HasNotNullVariable("FinTelNumberEntered") && Phone.IsComplete)
            {
                _finTelNumber = ClientService.Variables.ValueFor<string>("fin_tel_number");
                Phone.ClearAll();
            }

            if (!string.IsNullOrEmpty(_finTelNumber) || UserVariables.HasNotNullVariable("tel_number"))
            {
                // The known number, or else tel_number, is shown for confirmation only if the
                // input is incomplete and the number formats to a non-empty string; in every other
                // case the message replaces the confirm buttons.
                if (!Phone.IsComplete)
                {
                    _finTelNumber = _finTelNumber ?? UserVariables.ValueFor<string>("tel_number");
                    var number = _finTelNumber.ToString().GetFormattedPhoneWithoutCountryCode();
                    if (!string.IsNullOrEmpty(number))
                    {
                        TelNumber.Text = number;
                        return;
                    }
                }
            }

            ItsYourNumberMessage.Visibility = Visibility.Visible;
            ItsYourNumberAction.Visibility = Visibility.Collapsed;
        }

        protected override void ValidationCompleteInternal(ValidationParam parameters)
        {
            // The next page is loaded only for a confirmed client on ValidateAccount. Every other
            // success picks a code-entry page in this order: SMS flag, WELVITO request, IVR, calling
            // out, last digits of the caller.
            if(ClientService.Variables.ValueFor<string>("client_confirmed") == "1" && parameters.RequestType == "ValidateAccount")
            {
                RouterFactory.GetRouter(ModuleContext.ClientServiceContext.PayMethod)
                    .LoadNextPage(UIDispatcher.GetLastPageHistoryWithSkipAreas(PageArea));
                UIDispatcher.RemovePageHistoryAreas(Areas.VerificationsAreas);
            }
            else
            {
                if (ClientService.Variables.ValueFor<string>("use_sms_for_payment_confirm") == "1")
                {
                    UIDispatcher.LoadFinTelNumberSmsConfirmAfterCallPage();
                }
                else if (parameters.RequestType == "generate_welvito_code_ft")
                {
                    UIDispatcher.LoadFinTelNumberSmsConfirmAfterCallPage();
                }
                else if (ClientService.Variables.ValueFor<string>("use_ivr_code_enter") == "1")
                {
                    UIDispatcher.LoadUseIvrCodeEnterPage();
                }
                else if(ClientService.Variables.ValueFor<string>("use_сall_yourself_method") == "1")
                {
                    UIDispatcher.LoadCallYourselfEnterCodePage();
                }
                else
                {
                    UIDispatcher.LoadFinTelNumberEnterLastDigitsOfСallingNumberPage();
                }
            }
        }

        protected override bool ValidationFailedInternal(ValidationParam parameters)
        {
            // Returns true, meaning handled, when an error code was handled, a validate_message
            // was shown and removed, or the message is empty and the fixed message box is shown;
            // only otherwise does the base handling run.
            if (UIDispatcher.HandleValidationErrorCode())
                return true;

            // A forced WELVITO flag loads the SMS confirm page and is removed so it applies only
            // once; the message checks below still run.
            if (base.ClientServiceManager.CurrentItem.HasNotNullVariable("force_enter_welvito_code_ft"))
            {
                UIDispatcher.LoadFinTelNumberSmsConfirmAfterCallPage();
                Variables.Remove("force_enter_welvito_code_ft");
            }

            if (base.ClientServiceManager.CurrentItem.HasNotNullVariable("validate_message"))
            {
                UIDispatcher.ShowInfoMessageBoxWithTryTranslate(
                    ((IClientServiceConvertible)base.ClientServiceManager.CurrentItem).Variables.PopValueFor<string>("validate_message"));
                return true;
            }
            else if (string.IsNullOrEmpty(((IClientServiceConvertible)base.ClientServiceManager.CurrentItem).Variables.ValueFor<string>("validate_message")))
            {
                UIDispatcher.ShowInfoMessageBox(2608);
                return true;
            }

            return base.ValidationFailedInternal(parameters);
        }

        protected override void ValidationError(ValidationParam parameters)
        {
            // Shows the same fixed message box that ValidationFailedInternal uses for an empty
            // validate_message.
            UIDispatcher.ShowInfoMessageBox(2608);
        }

        private void MakeQR()
        {
            if (DisableTelegramBotCnsConfirm)
            {
                return;
            }
            // Qr raises a change notification for bindings, and QrCode.Text is set directly as
            // well.
            Qr = string.Format(TelegramBotCnsConfirmQrUrl, ClientServiceManager.ClientCnsId);
            QrCode.Text = Qr;
        }

        private void AgreeWithCallClick(object sender)
        {
            // Stored as "1" or "0" in UserVariables and logged with the client's choice.
            UserVariables["agree_with_call"] = IsAgreeWithCall ? "1" : "0";
            Logger.Info($"Клієнт{(IsAgreeWithCall ? String.Empty : " НЕ")} погодився з комерційним викликом.");
        }

        private void InitAgreeWithCall()
        {
            AgreeWithCallCommand = new RelayCommand(AgreeWithCallClick);
        }
    }
}
