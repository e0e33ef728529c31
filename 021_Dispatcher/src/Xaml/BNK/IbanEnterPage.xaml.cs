    /*
     * Walks the user through a bank-transfer form: payer phone and name, recipient name and tax
     * code, IBAN and purpose, opening an on-screen keyboard for each input that is still empty.
     * _inputs holds the input controls, and _indexesOfEmptyFields with _currentIndex forms a
     * cursor over the incomplete ones. Each keyboard's forward callback advances the cursor and
     * its back callback moves it back. When the phone input is finished, the payer is looked up by
     * phone on a background thread, and a name that is found fills PayerName before the cursor
     * moves on. Next checks the IBAN and tax codes, records display requisites and starts
     * validation, and ValidationComplete may reopen the payer tax-code keyboard before handing on.
     */
    namespace Dispatcher.Xaml.BNK
    {
        using System;
        using System.Collections.Generic;
        using System.Linq;
        using System.Threading;
        using System.Windows.Controls;
        using System.Windows.Data;
        using System.Windows.Input;

        using Controls;
        using Controls.Commands;
        using Controls.Inputs;
        using Context;
        using Dispatcher.Commands;

        using Garvifen.BusinessObjects;
        using Garvifen.BusinessObjects.Commissions;
        using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.PaymentTemplate;
        using Garvifen.BusinessObjects.Service;
        using Garvifen.BusinessObjects.Validation;
        using Garvifen.TerminalServer.PaymentsService;
        using Garvifen.Terminal.Modules;

        using global::Utilities;
        using global::Utilities.ExtensionHelpers;

        using Helpers;
        using Interfaces;
        using Interfaces.DB;
        using Interfaces.DB.Enums;
        using Interfaces.Modules;
        using Interfaces.UI.Interfaces;

        using Extensions;

        public partial class IbanEnterPage : Dispatcher.Controls.Page
        {
            private readonly IBNCController _bnkController;

            private IDBKioskData kioskData;

            /// <summary>
            /// Resolved on first access and kept for the life of the page.
            /// </summary>
            private IDBKioskData KioskData => kioskData ?? (kioskData = DependencyManager.Resolve<IDBKioskData>());

            private List<IBaseInput> _inputs;

            /// <summary>
            /// Indexes into _inputs of the inputs still to visit, in visit order; null until a walk
            /// builds it, and set back to null once the cursor runs past its end.
            /// </summary>
            private List<int> _indexesOfEmptyFields;

            /// <summary>
            /// Phone number of the last lookup started; a repeat pass with the same number and a
            /// filled name skips the lookup.
            /// </summary>
            private string lastPhone;

            /// <summary>
            /// True when the kiosk property is "1", and a missing or empty value counts as "1". The
            /// result is cached in a static field, so every later instance of the page reuses the
            /// first value read.
            /// </summary>
            protected bool CheckInnInBnk =>
                (_checkInnInBnk ?? (_checkInnInBnk = KioskData.GetKioskProperty(KioskPropertyKeys.CheckInnInBnk).ForceDefaultIfNullOrEmpty("1") == "1")).Value;

            private static bool? _checkInnInBnk;

            private bool _needPayerINN;
            /// <summary>
            /// Decides whether the payer tax code is visited by the keyboard walk and checked by
            /// Next; bindings are notified only when the value actually changes.
            /// </summary>
            public bool NeedPayerINN
            {
                get
                {
                    return _needPayerINN;
                }
                private set
                {
                    if (value == _needPayerINN)
                    {
                        return;
                    }

                    _needPayerINN = value;
                    NotifyPropertyChanged(nameof(this.NeedPayerINN));
                }
            }

            public IbanEnterPage()
            {
                // Set before the first walk, because building the empty list drops the payer
                // tax-code input when this is false.
                NeedPayerINN = Variables.HasNotNullVariable("payer_inn_enter_required");
                this.NextCommand = new RelayCommand(this.ExecuteNext, this.CanExecuteNext);
                this.BackCommand = new RelayCommand(this.ExecuteBack);
                this.InitializeComponent();
                // Next needs a complete phone: the input takes the service's "Phone" settings.
                this.Phone.Mask = ServiceDictionary.GetValue<string>(ClientServiceContext.CurrentServiceID, "Phone", "Mask");
                this.Phone.Codes = ServiceDictionary.GetValue<string>(ClientServiceContext.CurrentServiceID, "Phone", "Codes");
                // Bound after the mask, so that a stored number is laid into the mask's places.
                this.Phone.SetBinding(PhoneInput.TextProperty, new Binding("UserVariables[tel_number]") { Source = this, Mode = BindingMode.TwoWay });

                this._bnkController = DependencyManager.Resolve<IConnectionManager>().BncController;

                // Only inputs that are direct children of StackPanels inside Details are included;
                // their order here sets the walk order, and every index list points into this
                // list.
                _inputs = Details.Children.OfType<StackPanel>().SelectMany(x=>x.Children.OfType<IBaseInput>()).ToList();

                // _currentIndex is still -1 here, so the phone-lookup branch is skipped and the
                // first empty input gets its keyboard.
                DisplayTheKeyboardForAnEmptyInputField();
            }

            #region Клавиатура

            /// <summary>
            /// Текущая позиция списка _indexesOfEmptyFields
            /// </summary>
            private int _currentIndex = -1;

            /// <summary>
            /// Ищем и запускае на передний план клавиатуру для не заполненного поля
            /// </summary>
            private void DisplayTheKeyboardForAnEmptyInputField()
            {
                // Runs each time a keyboard is closed going forward; the lookup applies only when
                // the input just left was the phone and it holds a full number.
                if (_currentIndex > -1 && _inputs[_indexesOfEmptyFields[_currentIndex]] == Phone &&
                    Phone.IsComplete)
                {
                    // The lookup is skipped only when a name is already filled and the number is
                    // the same as at the last lookup; changing the number starts a new lookup even
                    // when a name exists.
                    if (!(PayerName.IsComplete && lastPhone == UserVariables["tel_number"].ToString()))
                    {
                        // The window stays open until the UI-thread callback below closes it,
                        // whether or not the lookup succeeds.
                        UIDispatcher.ShowValidationWindow();

                        lastPhone = UserVariables["tel_number"].ToString();
                        var phoneText = ValueFormatter.Trim("tel_number", UserVariables["tel_number"].ToString());

                        Run.OnBackgroundThread(() =>
                        {
                            PayerInfo payerInfo = null;
                            try
                            {
                                // A lock id of 0 means none has been created yet; one is derived
                                // from the terminal id and kept on ClientService for later calls.
                                if(ClientService.KioskLockId == 0)
                                {
                                    ClientService.KioskLockId = DispatcherCommon.GetUniqueId(Certificates.TerminalID, true);
                                }

                                using(IPaymentsService service = ModuleContext.ConnectionManager.PaymentsService)
                                {
                                    payerInfo = service.GetPayerInfoByPhoneNumber(ClientService.KioskLockId, phoneText);
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failed lookup is only logged; the finally block still moves
                                // the cursor on and closes the window.
                                Logger.Error("Не вдалося завантажити інформація про платника.", ex);
                            }
                            finally
                            {
                                Run.OnUiThread(
                                    null,
                                    () =>
                                    {
                                        // When a name arrives, the remaining list is refreshed so
                                        // that PayerName, now complete, is passed over instead of
                                        // opened.
                                        var needUpdateEmptyFields = false;
                                        if (payerInfo != null && !string.IsNullOrEmpty(payerInfo.Fio))
                                        {
                                            UserVariables["payer_name"] = payerInfo.Fio;
                                            // The variable announces no change, so the input takes the name too.
                                            PayerName.Text = payerInfo.Fio;
                                            needUpdateEmptyFields = true;
                                        }

                                        SelectAndDisplayAKeyboardForAnEmptyInputField(needUpdateEmptyFields);

                                        UIDispatcher.CloseDialogWindow();
                                    });
                            }                        
                        }, 2, ThreadPriority.Normal);

                        // The cursor is not advanced here; the background callback advances it, so
                        // the next keyboard waits for the lookup to finish.
                        return;
                    }
                }

                SelectAndDisplayAKeyboardForAnEmptyInputField();
            }

            /// <summary>
            /// Выбираем из списка индекс незаполненного поля и запускаем ему клавиатуру
            /// </summary>
            /// <param name="needUpdateEmptyFields">Если true, обновляет список полей</param>
            private void SelectAndDisplayAKeyboardForAnEmptyInputField(bool needUpdateEmptyFields = false)
            {
                // Built once per walk from every incomplete input in _inputs order, without the
                // payer tax code when it is not required.
                if (_indexesOfEmptyFields == null)
                {
                    _indexesOfEmptyFields = _inputs.Where(x => !x.IsComplete).Select(x => _inputs.IndexOf(x)).ToList();

                    if(!NeedPayerINN)
                    {
                        _indexesOfEmptyFields?.Remove(_inputs.IndexOf(PayerInn));
                    }
                }

                // Drops entries after the cursor whose inputs have become complete and keeps those
                // at or before it, so _currentIndex still names the same field. Example: list
                // [0,1,3,4] with the cursor at 0 and input 1 now filled leaves [0,3,4], and the
                // increment below then opens input 3.
                if (needUpdateEmptyFields && _currentIndex < (_indexesOfEmptyFields.Count - 1))
                {
                    _indexesOfEmptyFields?
                        .Skip(_currentIndex + 1)
                        .Where(x=> _inputs[x].IsComplete)
                        .ToList()
                        ?.ForEach(x => _indexesOfEmptyFields.Remove(x));
                }

                _currentIndex++;

                // Past the end the walk is over; the list is cleared so that the next walk
                // rebuilds it from whatever is still empty.
                if (_indexesOfEmptyFields != null && (_currentIndex >= 0 && _currentIndex <= (_indexesOfEmptyFields.Count - 1)))
                {
                    ShowKeyboard(_inputs[_indexesOfEmptyFields[_currentIndex]]);
                }
                else
                {
                    _indexesOfEmptyFields = null;
                }
            }

            /// <summary>
            /// Возвращаем предыдущую клавиатуру из списка _indexesOfEmptyFields
            /// </summary>
            private void DisplayThePreviousKeyboard()
            {
                // At the first entry the cursor drops to -1 and no keyboard opens, while the list
                // stays as it is.
                _currentIndex--;
                if (_indexesOfEmptyFields != null && (_currentIndex >= 0 && _currentIndex <= (_indexesOfEmptyFields.Count - 1)))
                {
                    ShowKeyboard(_inputs[_indexesOfEmptyFields[_currentIndex]]);
                }
            }
            #endregion

            public ICommand NextCommand { get; }

            public ICommand BackCommand { get; }

            private void ExecuteBack(object o)
            {
                UIDispatcher.LoadPage("BNK/UserEnter");
            }

            /// <summary>
            /// Checks run in order and stop at the first failure, each with its own numbered
            /// message: IBAN, then recipient tax code, then payer tax code.
            /// </summary>
            private void ExecuteNext(object o)
            {
                if (!AccountsValidator.ValidateBankAccount(this.IBAN.Text))
                {
                    UIDispatcher.ShowInfoMessageBox(2411);
                    return;
                }

                // The kiosk property behind CheckInnInBnk turns both tax-code checks off together.
                if (CheckInnInBnk && !GovCodesValidator.CheckIfInnInStrValid(this.DestOKPO.Text))
                {
                    UIDispatcher.ShowInfoMessageBox(2878);
                    return;
                }

                if (CheckInnInBnk && NeedPayerINN && !GovCodesValidator.CheckIfInnInStrValid(PayerInn.Text))
                {
                    UIDispatcher.ShowInfoMessageBox(2877);
                    return;
                }

                // A detail key that has a parameter uid is named by that uid and marked IsUid; any
                // other key is named by the key itself.
                foreach (var detail in ClientServiceManager.CurrentItem.DisplayDetails)
                {
                    var dispReq = new ServiceDisplayRequisite()
                    {
                        Value = detail.Key,
                        Name = (TerminalParameterLocalizer.GetParameterUid(detail.Key)?.ToString() ?? detail.Key),
                        IsUid = TerminalParameterLocalizer.GetParameterUid(detail.Key) != null
                    };
                    this.DisplayRequisites.Add(dispReq);
                }

                WindowCommands.Validate.Execute(null);
            }

            /// <summary>
            /// Next is enabled only after the processing agreement is accepted and the phone, both
            /// names, recipient tax code, purpose, the payer tax code when required, and a
            /// non-empty IBAN are all complete.
            /// </summary>
            private bool CanExecuteNext(object o)
            {
                if (!ProcessingAgreement.IsAgreed)
                {
                    return false;
                }

                var inputs = new[]
                                    {
                                        this.PayerName, this.DestName, this.DestOKPO, this.TranDest
                                    };
                if (!this.Phone.IsComplete
                    || (NeedPayerINN && !this.PayerInn.IsComplete)
                    || inputs.Any(f => !f.IsComplete))
                {
                    return false;
                }

                return this.IBAN.HasText && this.IBAN.IsComplete;
            }

            private void ShowTextKeyboard(object sender, System.Windows.RoutedEventArgs e)
            {
                // Touching an input starts a new walk over the empty inputs, with the payer tax
                // code included only when it is required.
                _indexesOfEmptyFields = _inputs.Where(x=>!x.IsComplete&&(x==PayerInn&&NeedPayerINN || x!=PayerInn)).Select(x => _inputs.IndexOf(x)).ToList();

                _currentIndex = -1;
                var input = sender as IBaseInput;
                if (input != null)
                {
                    // The touched input is moved to the front, or added there even if it is
                    // complete, and the cursor is placed on it, so going forward continues through
                    // the other empty inputs in order.
                    _indexesOfEmptyFields.Remove(_inputs.IndexOf(input));
                    _indexesOfEmptyFields.Insert(0, _inputs.IndexOf(input));
                    _currentIndex = 0;                    
                }

                ShowKeyboard(input);
            }

            private void ShowKeyboard(IBaseInput sender)
            {
                // The recipient-name keyboard is given the payer name's current text and the
                // payer-name keyboard is given the recipient name's. All inputs get the same
                // forward and back callbacks, which drive the walk.
                if (sender is ITextInput textBox)
                {
                    if (textBox?.Name == nameof(DestName))
                    {
                        UIDispatcher.ShowTextKeyboard(textBox, false, PayerName.Text, DisplayTheKeyboardForAnEmptyInputField, DisplayThePreviousKeyboard, logoImage: this.LogoImage.Source);
                    }
                    else if (textBox?.Name == nameof(PayerName))
                    {
                        UIDispatcher.ShowTextKeyboard(textBox, false, DestName.Text, DisplayTheKeyboardForAnEmptyInputField, DisplayThePreviousKeyboard, logoImage: this.LogoImage.Source);
                    }
                    else
                    {
                        sender.ShowKeyboard(DisplayTheKeyboardForAnEmptyInputField, DisplayThePreviousKeyboard, logoImage: this.LogoImage.Source);
                    }
                }
                else
                {
                    sender.ShowKeyboard(DisplayTheKeyboardForAnEmptyInputField, DisplayThePreviousKeyboard, logoImage: this.LogoImage.Source);
                }
            }

            private void TranSumMouseUp(object sender, System.Windows.RoutedEventArgs e)
            {
                // A VAT commission processor is set on the current item before the amount is
                // entered.
                ClientServiceManager.CurrentItem.CommissionProcessor = new CommissionProcessorVat();
                UIDispatcher.ShowMoneyInputKeyboard(isNcpRateCurrency: false);
            }

            protected override void ValidationComplete(ValidationParam parameters)
            {
                // The requirement is read again here because it may have changed since the page
                // was built.
                NeedPayerINN = Variables.HasNotNullVariable("payer_inn_enter_required");
                // If a payer tax code is required but payer_inn has no value, a new walk starts on
                // that input and base handling is held back for this pass.
                if (NeedPayerINN && !Variables.HasNotNullVariable("payer_inn"))
                {
                    _indexesOfEmptyFields?.Add(_inputs.IndexOf(PayerInn));
                    ShowTextKeyboard(PayerInn, null);
                    return;
                }
                base.ValidationComplete(parameters);
            }
        }
    }
