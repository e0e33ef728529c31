/*
 * Drives the card number step of a money transfer. The number is typed in or comes from the card
 * reader. Reader numbers are checked against a BIN and a regex taken from the service's
 * AgreementID settings. Next either runs online validation or walks through the validity date,
 * phone and cardholder name pages. The Text setter mirrors the value into CardNumber, and after
 * construction it clears the stored card_valid_till, so a date read from a card never stays with a
 * changed number. _lastCard and the stored card_reader_value detect a different card, and in that
 * case ClearCardData resets the client confirmation and the identification variables.
 */
using System;
using System.Globalization;
using System.Windows.Input;
using System.Windows.Threading;
using Dispatcher.Commands;
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Controls.Commands;
using Dispatcher.Helpers;
using Dispatcher.MessageBoxes;
using Dispatcher.Xaml.NCP.ViewModels;
using Interfaces;
using Interfaces.ClientService;
using Utilities;
using Utilities.ExtensionHelpers;
using Garvifen.BusinessObjects;
using System.Text.RegularExpressions;
using Garvifen.BusinessObjects.Client;
using Garvifen.BusinessObjects.PR;
using Garvifen.BusinessObjects.Payments;

namespace Dispatcher.Xaml.MoneyTransfers.ViewModels
{
    /// <summary>
    /// Вьюмодель формы ввода номера карты для ПЦ
    /// </summary>
    public class CardNumberEnterVM : PageVM
    {
        /// <summary>
        /// Флаг пропуска страницы при чтении карты через NFC
        /// </summary>
        private bool _needSkipCardPage;

        /// <summary>
        /// Флаг что номер карты корректный
        /// </summary>
        private bool _isComplete;

        /// <summary>
        /// Флаг, что пользователь дал разрешение на обработку персональных данных
        /// </summary>
        private bool _isAgreed;

        /// <summary>
        /// Флаг, показывающий, что сумма перевода задана
        /// </summary>
        private bool _containsTransferAmount;

        /// <summary>
        /// Backing field for Text; every assignment also writes CardNumber.
        /// </summary>
        private string _text;
        /// <summary>
        /// Filled from GroupedPayMin only when online validation is required.
        /// </summary>
        private decimal _transferAmount;
        private ICommand _nextCommand;

        /// <summary>
        /// Флаг завершения инициализации. После него изменение номера карты сбрасывает срок её действия.
        /// </summary>
        private bool _isLoaded;

        public IClientService ClientService
        {
            get
            {
                return ClientServiceManager.CurrentItem;
            }
        }

        public int PayMethod
        {
            get
            {
                return ClientServiceContext.PayMethod;
            }
        }

        /// <summary>
        /// Stays empty until the first Next, and ClearByCard only compares once it holds a value,
        /// so the first press never clears card data.
        /// </summary>
        private string _lastCard = string.Empty;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="CardNumberEnterVM"/>.
        /// </summary>
        public CardNumberEnterVM()
        {
            // Defaults the payment method to card only when none is chosen yet. A method set
            // earlier is kept.
            if (PaymentMethod.Undefined.IsEqual(PayMethod))
            {
                ClientServiceContext.PayMethod = PaymentMethod.Card.GetId();
            }
            // Runs while _isLoaded is still false, so seeding Text here leaves card_valid_till
            // intact.
            Text = CardNumber;
            // The agreement starts accepted, so Next initially depends only on IsComplete.
            IsAgreed = true;
            _needSkipCardPage = ModuleContext.ServiceDictionary.GetValue<bool>("SkipPageWhenReadingViaNFC", false);

            // The reader value prefills the number only when acc_number is empty.
            if (string.IsNullOrEmpty(ClientServiceContext.UserVariables["acc_number"] as string))
            {
                var cardReaderValue = ClientServiceContext.UserVariables["card_reader_value"] as string;
                // SetCardNumberValue ignores null or empty input, so with no reader value Text
                // keeps its seeded value.
                SetCardNumberValue(cardReaderValue);
                if (!string.IsNullOrEmpty(cardReaderValue) && _needSkipCardPage)
                {
                    // The page is skipped only when a reader value exists and
                    // SkipPageWhenReadingViaNFC is on.
                    NeedSkipThisPage = true;
                }
            }
            // The flag is compared as the string "True", which is what true.ToString() yields.
            if (Variables.HasVariable<string>("ClientService.RequireOnlineValidation", true.ToString()))
            {
                TransferAmount = ClientServiceManager.GroupedPayMin;
                ClientServiceManager.CurrentItem.TotalCashSum = TransferAmount;
                // Only a positive amount counts. For example, a GroupedPayMin of 0 gives
                // ContainsTransferAmount false.
                ContainsTransferAmount = TransferAmount > decimal.Zero;
            }
            // Set last. From here on, every Text change clears card_valid_till.
            _isLoaded = true;
        }

        protected override void CardReaderOnCardInserted(object sender, CommandResult<CardData> e)
        {
            // Returns before any clearing, so a blocked state leaves the previous card data
            // untouched.
            if (ModuleContext.PaymentsReceiver.State.IsBlockedNfcReadPrState())
            {
                Logger.Warn($"Card processing is blocked due to current PR state: {ModuleContext.PaymentsReceiver.State}. Ignoring card event.");
                return;
            }

            //Переносим в начало обработки события ридера, а то через таск что выполняется чуточку дольше иногда номер карты не запишется, 
            //потом как раз код запустится что "проверка карты по скам спискам", которая тоже очищает карточные данные. А после уже они записались и не затерлись.
            if (!string.IsNullOrEmpty(e?.Value?.Number))
            {
                ClearByCardreader(e.Value.Number);
            }

            UIDispatcher.CardReaderOnCardInserted(e, cardData =>
            {
                //перевірка чи bin співпадає з настроєним
                if (ValidateCardNumber(cardData.Number))
                {
                    SetCardNumberValue(cardData.Number);
                    // Written after SetCardNumberValue, because the Text setter clears
                    // card_valid_till once loaded. In the reverse order the date would be wiped.
                    // For example, a card valid until March 2027 stores "03/27".
                    ClientServiceContext.UserVariables["card_valid_till"] = cardData.ValidTill.ToString("MM/yy", CultureInfo.InvariantCulture);

                    if (_needSkipCardPage)
                    {
                        Logger.Info("Перехід на наступну сторінку по прараметру SkipPageWhenReadingViaNFC.");
                        // Queued with BeginInvoke, so Next runs after the current reader callback
                        // has finished.
                        Run.BeginInvokeOnUiThread(null, () =>
                        {
                            NextCommand?.Execute(null);
                        }, DispatcherPriority.Normal);
                    }
                }
                else
                {
                    Run.OnUiThread(null, () =>
                    {
                        // The popup receives ClearCardData as its callback for clearing the
                        // rejected card.
                        UIDispatcher.ShowMessageBox(new CreditСardNotSupportedPopup(cardData.Number, ClearCardData), 30, true, false, true);
                    }, DispatcherPriority.Normal);

                    Logger.Info("BIN карты не совпадает с настроенным BIN.");
                }
            }, !_needSkipCardPage);
        }

        /// <summary>
        /// Валидация номера карты по BIN или по Regex из настроек сервиса
        /// </summary>
        /// <param name="cardNumber">Номер карты</param>
        /// <returns></returns>
        private bool ValidateCardNumber(string cardNumber)
        {
            // A null or empty number passes here, so this check never rejects an absent number.
            if (string.IsNullOrEmpty(cardNumber))
                return true;

            //шаблон регулярного выражения из настроек сервиса, если этот параметр пустой, то не проверяем
            var regex = ModuleContext.ServiceDictionary.GetValue<string>(ClientServiceContext.CurrentServiceID, "AgreementID", "CompleteMask");
            var displayPattern = ModuleContext.ServiceDictionary.GetValue<string>(ClientServiceContext.CurrentServiceID, "AgreementID", "DisplayPattern");
            // The BIN is the display pattern with its pattern character removed. For example,
            // "4149••••••••••••" gives "4149". A number starting "4149" passes and one starting
            // "5168" fails.
            var patternChar = displayPattern.GetPatternChar('•');
            //получаем bin карты
            var bin = displayPattern?.Replace(patternChar.ToString(), string.Empty);

            //проверяем начало номера карты на совпадение с BIN
            if (!string.IsNullOrEmpty(bin) && cardNumber.Length >= bin.Length)
            {
                var binFromCardNumber = cardNumber.Substring(0, bin.Length);

                if (!string.IsNullOrEmpty(bin) && binFromCardNumber != bin)
                {
                    return false;
                }
            }

            // Regex.IsMatch succeeds on a match anywhere in the number unless the pattern itself
            // is anchored.
            if (!string.IsNullOrEmpty(regex) && !Regex.IsMatch(cardNumber, regex))
                return false;

            return true;
        }

        /// <summary>
        /// Together with IsAgreed, this gates NextCommand.
        /// </summary>
        public bool IsComplete
        {
            get { return _isComplete; }
            set
            {
                _isComplete = value;
                NotifyPropertyChanged("IsComplete");
            }
        }

        public string Text
        {
            get { return _text; }
            set
            {
                _text = value;
                CardNumber = _text;
                if (_isLoaded)
                {
                    // For example, after a reader read the user edits the number. card_valid_till
                    // is cleared, so ExecuteNext asks for the date manually.
                    ClientServiceContext.UserVariables["card_valid_till"] = string.Empty;
                }
                NotifyPropertyChanged("Text");
            }
        }

        /// <summary>
        /// Согласие на обработку персональных данных
        /// </summary>
        public bool IsAgreed
        {
            get { return _isAgreed; }
            set
            {
                _isAgreed = value;
                NotifyPropertyChanged("IsAgreed");
            }
        }

        public bool ContainsTransferAmount
        {
            get { return _containsTransferAmount; }
            set
            {
                _containsTransferAmount = value;
                NotifyPropertyChanged("ContainsTransferAmount");
            }
        }

        public decimal TransferAmount
        {
            get { return _transferAmount; }
            set
            {
                _transferAmount = value;
                NotifyPropertyChanged("TransferAmount");
            }
        }

        public ICommand NextCommand
        {
            get
            {
                // Created on first access and cached for later gets.
                return _nextCommand ?? (_nextCommand = new RelayCommand(ExecuteNext, CanExecuteNext));
            }
        }

        public int CurrentServiceId
        {
            get
            {
                return ClientServiceContext.CurrentServiceID;
            }
        }

        private bool CanExecuteNext(object o)
        {
            return IsComplete && IsAgreed;
        }

        private void SetCardNumberValue(string value)
        {
            if (string.IsNullOrEmpty(value))
                return;

            Text = value;
            // A programmatic Text change raises no input event, so command re-evaluation is queued
            // at Input priority to re-query CanExecuteNext.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(CommandManager.InvalidateRequerySuggested));
        }

        private void ExecuteNext(object o)
        {
            //если кликнули внапред, а он последний был несовпавший, или пропал - очищаем номер карты
            ClearByCard();

            // A number rejected by AccountsValidator shows an info message, and the flow stays on
            // this page.
            if (!AccountsValidator.CheckCardNumber(Text))
                UIDispatcher.ShowInfoMessageBox(2410, 7, true, false, null, true, null, null);
            else
            {
                // Online validation hands off to the Validate window command and skips the page
                // chain below.
                if (Variables.HasVariable<string>("ClientService.RequireOnlineValidation", true.ToString()))
                {
					WindowCommands.Validate.Execute(null);
				}
                else
                {
                    // Set before any of the following pages is loaded.
                    Variables["RequireProcessingAgreement"] = true.ToString();
                    //если срок действия не считан с карты, запрашиваем его вручную
                    if (String.IsNullOrEmpty(ClientServiceContext.UserVariables["card_valid_till"] as string))
                    {
                        UIDispatcher.ShowEnterCardValidUntilPage(() =>
                        {
                            // The phone page's command opens the cardholder name page. That page's
                            // command sets NeedSetLastCommandsOnPreviousPage and loads the
                            // previous page.
                            UIDispatcher.LoadPhoneEnterPage(new RelayCommand(obj =>
                            {
                                UIDispatcher.LoadEnterCardholderNamePage(null,
                                    new RelayCommand(ob =>
                                    {
                                        // Written before LoadPreviousPage runs, so the flag is
                                        // already set when the previous page is loaded.
                                        Variables["NeedSetLastCommandsOnPreviousPage"] = true.ToString();
                                        WindowCommands.LoadPreviousPage.Execute(ob);
                                    }));
                            }), null, null, false);
                        });

                    }
                    else
                    {
                        UIDispatcher.LoadPhoneEnterPage(new RelayCommand(obj =>
                        {
                            UIDispatcher.LoadEnterCardholderNamePage(null,
                                new RelayCommand(ob =>
                                {
                                    Variables["NeedSetLastCommandsOnPreviousPage"] = true.ToString();
                                    WindowCommands.LoadPreviousPage.Execute(ob);
                                }));
                        }), null, null, false);
                    }
                }
            }
        }

        /// <summary>
        /// Очистка данных карты, если номер отличается от последнего.
        /// </summary>
        private void ClearByCard()
        {
            // For example, with _lastCard "4149000011112222" and Text now "4149000033334444", card
            // data is cleared. _lastCard then takes the new number in either case.
            if (!string.IsNullOrEmpty(_lastCard) && Text != _lastCard)
            {
                ClearCardData();
            }
            _lastCard = Text;
        }

        private void ClearByCardreader(string cardrederValue)
        {
            // Nothing is cleared when no earlier reader value is stored. Only a differing reader
            // number triggers clearing.
            if (ClientService.Variables.TryGetVariable<string>("card_reader_value", out var lastCardreder))
            {
                if (cardrederValue != lastCardreder)
                {
                    ClearCardData();
                }
            }
        }

        private void ClearCardData()
        {
            // Resets confirmation and removes identification and reader variables from both the
            // client service and the global variables.
            ClientService.IsClientConfirmed = false;
            ClientService.Variables.RemoveVariable("DoNotCloseKioskLock");
            ClientService.Variables.RemoveVariables(ValidationDataKey.ClientIdentificationVariables);
            ClientService.Variables.RemoveVariables(ValidationDataKey.CardReaderVariables);
            ClientServiceManager.GlobalVariables.RemoveVariables(GlobalConstants.ClientIdentificationVariables);
            // DoNotCloseKioskLock has already been removed above when this call runs.
            RequisitesValidator.CloseKioskLock();
        }
    }
}
