/*
 * View model for the card number entry page. It pre-fills the number from an earlier entry or a
 * card reader value, checks numbers against the service's configured BINs and mask, and then moves
 * on to validation. The constructor reads the skip-on-NFC setting and the BIN list, and pops the
 * unknown-BIN flag from global variables. That flag relaxes BIN restrictions and makes Load show a
 * commission warning. Reader events and the Next command both pass through ValidateCardNumber, and
 * a rejected number shows a not-supported popup that clears card data. For cash payments, Next
 * parks its final step in a global variable and opens the payment method choice page. Otherwise it
 * runs the phone-number check and starts requisites validation.
 */
namespace Dispatcher.Xaml.CreditCard
{
    using System;
    using System.Windows;
    using System.Windows.Input;

    using Dispatcher.Commands;
    using Dispatcher.Context;
    using Dispatcher.Controls;
    using Dispatcher.Controls.Base;
    using Dispatcher.Controls.Commands;
    using Dispatcher.MessageBoxes;
    using Dispatcher.Xaml.CombinatedCreditCard;

    using Garvifen.BusinessObjects;
    using Garvifen.BusinessObjects.PR;
    using Garvifen.BusinessObjects.Payments;
    using Dispatcher.Helpers;

    using Utilities;
    using Utilities.ExtensionHelpers;
    using Interfaces;

    public class CardNumberEnterVM : PageVM
    {
        /// <summary>
        /// Last number set by SetCardNumberValue. While it is empty, ClearByCard never clears
        /// anything.
        /// </summary>
        private string _lastCard = string.Empty;

        /// <summary>
        /// Raw BIN setting of the current service, passed unparsed to
        /// CardNumberRestrictions.IsAllowed.
        /// </summary>
        private string _cardBins;

        /// <summary>
        /// Comes from the module setting SkipPageWhenReadingViaNFC, which defaults to false. When
        /// true, a number read from a card advances the page without user input.
        /// </summary>
        protected bool _needSkipCardPage;

        private const bool
            // All restrictions are not checked if BIN is not known (the user will enter the card number manually)
            SkipAllRestrictionsWhenBinUnknown = true;

        /// <summary>
        /// Read once with PopValue in the constructor; a missing value counts as false.
        /// </summary>
        private readonly bool _isUnknownBinFromMainPage;

        private bool _isComplete;

        private bool _isAgreed;

        private bool _isVerified;

        private string _text;

        private ICommand _nextCommand;

        public Interfaces.ClientService.IClientService ClientService => PageVM.ClientServiceManager.CurrentItem;

        public int PayMethod => PageVM.ClientServiceContext.PayMethod;

        public CardNumberEnterVM()
        {
            // The Text setter writes the same value back to AccountNumber, so the two start out
            // equal.
            this.Text = this.AccountNumber; // MAIN-35394
            // Because agreement starts true, CanExecuteNext depends only on IsComplete unless the
            // view clears IsAgreed.
            this.IsAgreed = true;
            this.IsVerified = PageVM.ClientServiceManager.IsVerified || PageVM.ClientServiceManager.IsPaymentMethodVerified;

            _needSkipCardPage = ModuleContext.ServiceDictionary.GetValue("SkipPageWhenReadingViaNFC", false);
            _cardBins = ServiceDictionary.GetValue<string>(ClientServiceContext.CurrentServiceID, "CardBINs");

            _isUnknownBinFromMainPage = PageVM.ClientServiceManager.GlobalVariables.PopValue<bool>("UnknownBinOnDefaultService") ?? false;

            string accountNumber = PageVM.ClientServiceContext.UserVariables["acc_number"] as string;

            // Если номер карты ранее уже введен, то его необходимо оставить
            if (string.IsNullOrEmpty(accountNumber))
            {
                string cardReaderValue = PageVM.ClientServiceContext.UserVariables["card_reader_value"] as string;
                // SetCardNumberValue ignores an empty reader value, so Text keeps whatever
                // AccountNumber supplied.
                SetCardNumberValue(cardReaderValue);

                // The page is skipped only when a reader value exists, skipping is configured and
                // the BIN is known. With an unknown BIN the page stays so that Load can show the
                // commission warning.
                if (!string.IsNullOrEmpty(cardReaderValue) && _needSkipCardPage && !_isUnknownBinFromMainPage)
                {
                    this.NeedSkipThisPage = true;
                }
            }
        }

        private void ShowCommissionWarning()
        {
            PageVM.Logger.Info("BIN карти не заведений, клієнт на універсальному сервісі показуємо попередження про комісію.");
            UIDispatcher.ShowMessageBox(
                new CashToCardWithCommissionWarnMessagebox(
                    () =>
                        {
                            // After the warning closes, the page advances only if skipping is
                            // configured and a number is already present.
                            if(this._needSkipCardPage && !string.IsNullOrEmpty(this.Text))
                            {
                                PageVM.Logger.Info("Перехід на наступну сторінку по прараметру SkipPageWhenReadingViaNFC.");
                                NextCommand?.Execute(null);
                            }
                        }),
                60,
                suppressCardReader: true,
                closeOnFinalPageLoad: false,
                indepententWindow: true);
        }

        protected override void CardReaderOnCardInserted(object sender, CommandResult<CardData> e)
        {
            // Card events are dropped entirely while the payments receiver is in a state that
            // blocks NFC reads.
            if (ModuleContext.PaymentsReceiver.State.IsBlockedNfcReadPrState())
            {
                PageVM.Logger.Warn($"Card processing is blocked due to current PR state: {ModuleContext.PaymentsReceiver.State}. Ignoring card event.");
                return;
            }

            // If a card number was read, clear data left from another card
            if (!string.IsNullOrEmpty(e?.Value?.Number))
            {
                // ClearByCardreader compares the new number with the stored card_reader_value, so
                // reading the same card again keeps its data.
                this.ClearByCardreader(e.Value.Number);
            }

            UIDispatcher.CardReaderOnCardInserted(
                e,
                cardData =>
                    {
                        // if card number not suitable - reset card
                        if (!ValidateCardNumber(cardData.Number))
                        {
                            // The popup is posted through Run.OnUiThread at normal priority, and
                            // closing it runs ClearCardData.
                            Run.OnUiThread(
                                null,
                                () =>
                                    {
                                        UIDispatcher.ShowMessageBox(
                                            new CreditСardNotSupportedPopup(cardData.Number, this.ClearCardData),
                                            30,
                                            suppressCardReader: true,
                                            closeOnFinalPageLoad: false,
                                            indepententWindow: true);
                                    },
                                System.Windows.Threading.DispatcherPriority.Normal);

                            PageVM.Logger.Info("BIN карты не совпадает с настроенным BIN.");

                            return;
                        }

                        // A valid read sets the number; with skipping on, Next runs at once and
                        // repeats the full checks in ExecuteNext.
                        SetCardNumberValue(cardData.Number);

                        if (this._needSkipCardPage)
                        {
                            PageVM.Logger.Info("Перехід на наступну сторінку по прараметру SkipPageWhenReadingViaNFC.");
                            this.NextCommand?.Execute(null);
                        }
                    },
                !this._needSkipCardPage);
        }

        protected bool ValidateCardNumber(string cardNumber)
        {
            // Пустая карточка всегда правильная. При запуске с карты не передается номер, поэтому проверка не проходит.
            if (string.IsNullOrEmpty(cardNumber))
            {
                return true;
            }

            // The mask and the display pattern both come from the AgreementID settings of the
            // current service.
            var completeMask = ModuleContext.ServiceDictionary.GetValue<string>(ClientServiceContext.CurrentServiceID, "AgreementID", "CompleteMask");
            var displayPattern = ModuleContext.ServiceDictionary.GetValue<string>(ClientServiceContext.CurrentServiceID, "AgreementID", "DisplayPattern");
            var maskChar = MaskHelpers.GetPatternChar(displayPattern, '•');
            // Example: if GetPatternChar returns '•' for the pattern 411111••••••••••, binOnly
            // becomes 411111. With a null pattern, binOnly is null.
            var binOnly = displayPattern?.Replace(maskChar.ToString(), string.Empty);
            return CardNumberRestrictions.IsAllowed(cardNumber, binOnly, completeMask, _cardBins, GetRestrictionsCheckMode());
        }

        private CardRestrictionsCheckMode GetRestrictionsCheckMode()
        {
            // Skipping is requested when either the manager-wide SkipCardBinsCheck or the
            // unknown-BIN flag is set. Any mode other than Normal is logged.
            CardRestrictionsCheckMode mode =
                CardNumberRestrictions.GetCheckMode(ClientServiceManager.SkipCardBinsCheck || _isUnknownBinFromMainPage, SkipAllRestrictionsWhenBinUnknown);
            if (mode != CardRestrictionsCheckMode.Normal)
            {
                PageVM.Logger.Info("BIN карти не заведений, налаштовані BIN-и не перевіряємо.");
            }

            return mode;
        }

        public override void Load()
        {
            // A page flagged for skipping advances before base.Load, so its normal loading never
            // runs.
            if (NeedSkipThisPage)
            {
                PageVM.Logger.Info("Перехід на наступну сторінку по прараметру SkipPageWhenReadingViaNFC.");
                NextCommand?.Execute(null);
                return;
            }

            // When Consume reports an auto-advance, the page moves on only if the number passes
            // both the generic check and the BIN check. Otherwise the dialog window is closed and
            // loading continues.
            if (CombinedPageAutoNext.Consume())
            {
                if (!string.IsNullOrEmpty(this.Text) && AccountsValidator.CheckCardNumber(this.Text) && this.ValidateCardNumber(this.Text))
                {
                    PageVM.Logger.Info("Автоперехід далі з комбінованої сторінки: номер картки введено правильно.");
                    this.NeedSkipThisPage = true;
                    this.NextCommand?.Execute(null);
                    return;
                }

                // If card is incorrect or not set -> close popup to allow user enter card manually.
                UIDispatcher.CloseDialogWindow();
            }

            base.Load();

            // The warning comes after base.Load and only in the unknown-BIN case.
            if (_isUnknownBinFromMainPage)
            {
                ShowCommissionWarning();
            }
        }

        public bool IsComplete
        {
            get
            {
                return this._isComplete;
            }

            set
            {
                this._isComplete = value;
                this.NotifyPropertyChanged("IsComplete");
            }
        }

        public string Text
        {
            get
            {
                return this._text;
            }

            // Every set writes AccountNumber and notifies, even when the value is unchanged.
            set
            {
                this._text = value;
                AccountNumber = this._text;
                this.NotifyPropertyChanged("Text");
            }
        }

        public bool IsAgreed
        {
            get
            {
                return this._isAgreed;
            }

            set
            {
                this._isAgreed = value;
                this.NotifyPropertyChanged("IsAgreed");
            }
        }

        public bool IsVerified
        {
            get
            {
                return this._isVerified;
            }

            set
            {
                this._isVerified = value;
                this.NotifyPropertyChanged("IsVerified");
            }
        }

        /// <summary>
        /// Created on first access and then cached. It is virtual so that derived pages can supply
        /// another command.
        /// </summary>
        public virtual ICommand NextCommand => _nextCommand ?? (_nextCommand = new RelayCommand(ExecuteNext, CanExecuteNext));

        public override bool SuppressNfcPopup
        {
            get
            {
                // The NFC popup is suppressed as soon as any text is present.
                return !string.IsNullOrEmpty(this.Text);
            }
        }

        public int CurrentServiceId => ClientServiceContext.CurrentServiceID;

        protected bool CanExecuteNext(object o)
        {
            return this.IsComplete && this.IsAgreed;
        }

        private void SetCardNumberValue(string value)
        {
            // An empty value is ignored, so a missing reader value never clears an entered number.
            if (string.IsNullOrEmpty(value))
            {
                return;
            }

            Text = value;
            _lastCard = value;
            // Command availability is re-queried at Input priority, so Next's enabled state
            // reflects the new number.
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new Action(CommandManager.InvalidateRequerySuggested));
        }

        private void ExecuteNext(object o)
        {
            // Stale data is cleared first, then the generic card check runs, then the BIN check,
            // then the payment-method branch. A failure at any check stops the sequence.
            ClearByCard();

            if (!AccountsValidator.CheckCardNumber(Text))
            {
                UIDispatcher.ShowInfoMessageBox(2410, 7, true, false, null, true, null, null);
                return;
            }

            if (!ValidateCardNumber(Text))
            {
                UIDispatcher.ShowMessageBox(new CreditСardNotSupportedPopup(Text, this.ClearCardData), 30, true, false, true);

                return;
            }

            if (PaymentMethodIdExtensions.IsEqual(PaymentMethod.Cash, ClientServiceContext.PayMethod))
            {
                // The remaining step is stored under PageNextAction and is not run here.
                ClientServiceManager.GlobalVariables.SetValue("PageNextAction", new Action(this.ExecuteNextInternal));
                ClientServiceContext.LoadChoosePaymentMethodPage(true, false);
                return;
            }

            this.ExecuteNextInternal();
        }

        private void ExecuteNextInternal()
        {
            UIDispatcher.CheckIfNeedEnterPhoneNumber(
                () =>
                    {
                        RequisitesValidator.BeginValidate();
                    });
        }

        /// <summary>
        /// Очищує дані картки, якщо введений номер відрізняється від останнього встановленого
        /// </summary>
        private void ClearByCard()
        {
            // Example: if the reader set 4111111111111111 and the user edits Text to another
            // number, the card data is cleared. If no number was ever set this way, nothing is
            // cleared.
            if (!string.IsNullOrEmpty(this._lastCard) && Text != this._lastCard)
            {
                this.ClearCardData();
            }
        }

        /// <summary>
        /// Очищує дані картки, якщо зчитаний номер відрізняється від збереженого
        /// </summary>
        /// <param name="cardrederValue">Номер карти, зчитаний картрідером</param>
        private void ClearByCardreader(string cardrederValue)
        {
            string lastCard;
            // If no card_reader_value is stored, nothing is cleared.
            if (this.ClientService.Variables.TryGetVariable("card_reader_value", out lastCard)
                && cardrederValue != lastCard)
            {
                this.ClearCardData();
            }
        }

        protected void ClearCardData()
        {
            // Resets client confirmation and removes the identification and card-reader variables
            // from both the service and the global scope. Only then is the kiosk lock closed with
            // true.
            this.ClientService.IsClientConfirmed = false;
            this.ClientService.Variables.RemoveVariable("DoNotCloseKioskLock");
            this.ClientService.Variables.RemoveVariables(ValidationDataKey.ClientIdentificationVariables);
            this.ClientService.Variables.RemoveVariables(ValidationDataKey.CardReaderVariables);
            ClientServiceManager.GlobalVariables.RemoveVariables(GlobalConstants.ClientIdentificationVariables);
            RequisitesValidator.CloseKioskLock(true);
        }
    }
}
