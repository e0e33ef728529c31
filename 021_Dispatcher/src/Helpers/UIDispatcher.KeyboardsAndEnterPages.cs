/*
 * Part of the static UIDispatcher that shows validation and notice popups, on-screen keyboards and
 * data-entry pages, and picks which client verification page comes next. Each keyboard is one
 * lazily built instance that is added once to MainWindow.KeyboardContainer, made ActiveKeyBoard
 * and handed its target input with a dictionary of named options such as callbacks and a logo.
 * Page loaders call LoadPage, cast ScreenContent to the page type they expect, and replace its
 * next/back handlers only when the caller supplied them. The verification helpers read variables
 * of the client services in ClientServiceManager to choose between push identification, NFC or
 * phone entry, full name confirmation and IBAN transfer pages or popups. The numpad, validation,
 * notice and email popups are queued through Run.OnUiThread, while the IBAN popups call
 * ShowMessageBox directly.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Dispatcher.AnimationKeyboards;
using Dispatcher.AnimationKeyboards.AutoComplete;
using Dispatcher.Controls.Base;
using Dispatcher.Context;
using Dispatcher.Converters;
using Dispatcher.Validation;
using Dispatcher.Xaml;
using Dispatcher.Xaml.Generic;
using Interfaces;
using Interfaces.ClientService;
using Interfaces.Event.Dialog;
using Interfaces.UI.Interfaces;
using Interfaces.UI.Animation;
using log4net;
using Microsoft.Windows.Controls;
using Dispatcher.Xaml.PhoneNumberVerification;
using Garvifen.BusinessObjects.Client;
using Garvifen.BusinessObjects.GenericPageProperties;
using Garvifen.BusinessObjects.Payments;
using Utilities;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Helpers
{
    public static partial class UIDispatcher
    {
        #region Numpad message boxes
        /// <summary>
        /// timeout and blurBackground go straight to ShowMessageBox. The two trailing booleans are
        /// fixed here and take the same positions as in the other popup calls of this file, so keep
        /// their order when editing.
        /// </summary>
        public static void ShowFillInYourCardNumberQuicklyPopup(int timeout = 30, bool blurBackground = true)
        {
            // The box is created inside the delegate, so it is constructed when Run.OnUiThread
            // runs the delegate, not on the caller's thread.
            Run.OnUiThread(null, () => ShowMessageBox(new MessageBoxes.NFC.FillInYourCardNumberQuickly(), timeout,
                blurBackground, false, true));
        }

        /// <summary>
        /// Uses a fixed timeout of 60 with blur on. ValidationErrorBox is the same box that
        /// ShowValidationFailedMessage picks when only "validate_message" is present.
        /// </summary>
        public static void ShowValidationErrorMessage()
        {
            Run.OnUiThread(null, () => ShowMessageBox(new ValidationErrorBox(), 60, true, false, true));
        }

        // 10.05.2018 Запрет оплаты. Вывод сообщение из EPGSrvaer контейнера validate_message
        public static void ShowValidationFailedMessage()
        {
            // The checks run in priority order, so exactly one box is shown.
            // "use_validation_error_message_box" wins over "validate_message", and
            // ValidationFailedBox is the fallback when neither is set.
            Run.OnUiThread(null, () =>
            {
                // HasNotNullVariable needs a value, not just the key. If the current item holds
                // "use_validation_error_message_box" with a null value, the check falls through to
                // the "validate_message" test.
                if (ModuleContext.ClientServiceManager.CurrentItem.HasNotNullVariable("use_validation_error_message_box"))
                {
                    ShowMessageBox(new ValidationErrorMessageBox(), 60, true, false, true);
                }
                else if (ModuleContext.ClientServiceManager.CurrentItem.HasNotNullVariable("validate_message"))
                {
                    ShowMessageBox(new ValidationErrorBox(), 60, true, false, true);
                }
                else
                {
                    // Reached when the current item carries neither variable with a value, so the
                    // box does not depend on any server-side message text.
                    ShowMessageBox(new ValidationFailedBox(), 60, true, false, true);
                }
            });
        }
        #endregion

        /// <summary>
        /// If PopupContent is null or is not a BasePopupBox, the null-conditional call does nothing
        /// and no dialog-completed event is raised.
        /// </summary>
        public static void RaiseDialogResult(DialogResult result)
        {
            (PopupContent as BasePopupBox)?.RaiseDialogCompletedEvent(result);
        }

        /// <summary>
        /// The popup is built and shown on the UI thread through Run.OnUiThread. Any exception from
        /// building or showing it stays inside that delegate.
        /// </summary>
        public static void ShowTelegramTOMessageBox(int timeout = 60, bool blurBackground = true)
        {
            Run.OnUiThread(null, () =>
            {
                try
                {
                    // The same timeout is set on the box's own Timeout property and passed to
                    // ShowMessageBox, so both see the same value, for example 60 when the default
                    // is used.
                    ShowMessageBox(new MessageBoxes.ServiceMenu.TelegramTO
                    {
                        Timeout = timeout
                    }, timeout, blurBackground, false, true);
                }
                catch (Exception ex)
                {
                    // Only the exception message is logged, without the stack trace. The exception
                    // is not rethrown, so a failing popup leaves the UI thread running with
                    // nothing shown.
                    Logger.Error(ex.Message);
                }
            });
        }

        #region Keyboards

        /// <summary>
        /// Settings every on-screen keyboard is built with. Orientation is the window-wide side
        /// keyboards open at; None lets each keyboard keep its own.
        /// </summary>
        public static Orientation Orientation { get; set; } = Orientation.None;

        /// <summary>
        /// Copied into every keyboard when its Lazy is first evaluated. Changing it afterwards does
        /// not reach a keyboard that has already been built.
        /// </summary>
        public static string CustomButtonsGroup { get; set; }

        /// <summary>
        /// Read like CustomButtonsGroup, once per keyboard at construction, and assigned to the
        /// keyboard's VisualStateKeyboard.
        /// </summary>
        public static string VisualStateKeyboard { get; set; }

        /// <summary>
        /// Only the text keyboard takes this value, and it does so once, when that keyboard is
        /// built.
        /// </summary>
        public static object KeyboardInputDataContext { get; set; }

        #region TextKeyboard

        /// <summary>
        /// Built on the first TextKeyboard.Value access and then reused for every text input. The
        /// settings captured in the initializer are the static values at that first access.
        /// </summary>
        static Lazy<TextKeyboard> TextKeyboard { get; }
            = new Lazy<TextKeyboard>(() =>
            {
                // OrientationBind takes the window-wide Orientation while the keyboard's own
                // Orientation starts at Top. IsKeyPad is set only on this keyboard, and
                // IsSwitchable is false on all of the keyboards in this file.
                var textKeyboardControl = new TextKeyboard
                {
                    KeyboardInputDataContext = KeyboardInputDataContext,
                    OrientationBind = Orientation,
                    Orientation = Orientation.Top,
                    IsKeyPad = false,
                    IsSwitchable = false,
                    CustomButtonsGroup = CustomButtonsGroup,
                    VisualStateKeyboard = VisualStateKeyboard
                };

                return textKeyboardControl;
            });

        /// <summary>
        /// The optional arguments reach the keyboard only through the properties dictionary. With a
        /// null clickedControl, the keyboard is attached and made active but ShowKeyboard is never
        /// called.
        /// </summary>
        public static void ShowTextKeyboard(ITextInput clickedControl, bool isPassword = false,
            string substitution = null, Action nextCallback = null, Action backCallback = null,
            Action closeCallback = null, ImageSource logoImage = null)
        {
            var keyboardControl = TextKeyboard.Value;
            // The keyboard is a single shared element. Adding it to the container again would fail
            // because it already has a parent, so it is added only on first use.
            if (!MainWindow.KeyboardContainer.Children.Contains(keyboardControl))
            {
                MainWindow.KeyboardContainer.Children.Add(keyboardControl);
            }

            // Set before the null check, so a null control still switches ActiveKeyBoard to this
            // keyboard.
            ActiveKeyBoard = keyboardControl;

            if (clickedControl != null)
            {
                // The keys are looked up by name inside the keyboard, so their spelling and casing
                // must stay exactly as written. Null callbacks are stored as entries with null
                // values, not left out.
                var properties = new Dictionary<string, object>
                {
                    {"IsPassword", isPassword},
                    {"Substitution", substitution},
                    {"nextCallback", nextCallback},
                    {"backCallback", backCallback},
                    {"closeCallback", closeCallback},
                    {"logoImage", logoImage},
                };
                ActiveKeyBoard.ShowKeyboard(clickedControl, properties);
            }
        }
        #endregion

        /// <summary>
        /// clickedControl must be non-null because its Name is read. The keyboard kind is
        /// configured per control in ModuleContext.ServiceDictionary.
        /// </summary>
        public static void ShowKeyboard(ITextInput clickedControl, string defaultKeyboardType = "NumberKeyboard")
        {
            var input = ModuleContext.ServiceDictionary;

            // Looks up the "KeyboardType" entry stored under the control's name. If a control has
            // no entry, defaultKeyboardType, "NumberKeyboard" by default, is used and the switch
            // falls to the default case.
            var keyboardType = input.GetValue(clickedControl.Name, "KeyboardType", defaultKeyboardType);
            switch (keyboardType)
            {
                case "TextKeyboard":
                    ShowTextKeyboard(clickedControl);
                    break;
                case "DatePicker":
                    ShowDatePicker(clickedControl);
                    break;
                // Any value other than "TextKeyboard" or "DatePicker", including misspellings and
                // the default, opens the number pad with no callbacks.
                default:
                    ShowNumberKeyboard(clickedControl);
                    break;
            }
        }

        #region NumberPad

        /// <summary>
        /// Same lazy single-instance pattern as TextKeyboard, but without KeyboardInputDataContext
        /// or IsKeyPad.
        /// </summary>
        static Lazy<NumberPad> NumberPad { get; }
            = new Lazy<NumberPad>(() =>
            {
                var numKeyboardControl = new NumberPad
                {
                    OrientationBind = Orientation,
                    Orientation = Orientation.Top,
                    IsSwitchable = false,
                    CustomButtonsGroup = CustomButtonsGroup,
                    VisualStateKeyboard = VisualStateKeyboard
                };

                return numKeyboardControl;
            });

        /// <summary>
        /// Follows the same attach, activate and show order as ShowTextKeyboard, but passes only
        /// the callbacks and the logo.
        /// </summary>
        public static void ShowNumberKeyboard(ITextInput clickedControl, Action nextCallback = null,
            Action backCallback = null, Action closeCallback = null, ImageSource logoImage = null)
        {
            var keyboardControl = NumberPad.Value;
            if (!MainWindow.KeyboardContainer.Children.Contains(keyboardControl))
            {
                MainWindow.KeyboardContainer.Children.Add(keyboardControl);
            }

            ActiveKeyBoard = keyboardControl;

            // When clickedControl is null, the number pad becomes ActiveKeyBoard without being
            // shown for any input.
            if (clickedControl != null)
            {
                var properties = new Dictionary<string, object>
                {
                    {"nextCallback", nextCallback},
                    {"backCallback", backCallback},
                    {"closeCallback", closeCallback},
                    {"logoImage", logoImage},
                };
                ActiveKeyBoard.ShowKeyboard(clickedControl, properties);
            }
        }
        #endregion

        #region MoneyInputKeyboard

        /// <summary>
        /// Built once from the static keyboard settings current at first use, like the other
        /// keyboards here.
        /// </summary>
        static Lazy<MoneyInputKeyboard> MoneyInputKeyboard { get; }
            = new Lazy<MoneyInputKeyboard>(() =>
            {
                var moneyInputKeyboard = new MoneyInputKeyboard
                {
                    OrientationBind = Orientation,
                    Orientation = Orientation.Top,
                    IsSwitchable = false,
                    CustomButtonsGroup = CustomButtonsGroup,
                    VisualStateKeyboard = VisualStateKeyboard
                };

                return moneyInputKeyboard;
            });

        /// <summary>
        /// Unlike the other keyboards, this one has no target input. The amount is delivered
        /// through nextCallback as an object, and clientService is passed to the keyboard directly.
        /// </summary>
        public static void ShowMoneyInputKeyboard(IClientService clientService = null, Action<object> nextCallback = null,
            Action backCallback = null, Action closeCallback = null, ImageSource logoImage = null,
            bool allowSetZeroSum = false, bool isNcpRateCurrency = false)
        {
            var keyboardControl = MoneyInputKeyboard.Value;
            if (!MainWindow.KeyboardContainer.Children.Contains(keyboardControl))
            {
                MainWindow.KeyboardContainer.Children.Add(keyboardControl);
            }

            // Lazy.Value has already produced the instance, so the dictionary is always built
            // here. It adds allowSetZeroSum and isNcpRateCurrency to the usual callback entries.
            Dictionary<string, object> properties = null;
            if (keyboardControl != null)
            {
                properties = new Dictionary<string, object>
                {
                    {"nextCallback", nextCallback},
                    {"backCallback", backCallback},
                    {"closeCallback", closeCallback},
                    {"logoImage", logoImage},
                    {"allowSetZeroSum", allowSetZeroSum},
                    {"isNcpRateCurrency", isNcpRateCurrency},
                };
            }

            ActiveKeyBoard = keyboardControl;
            // This is the three-argument ShowKeyboard: the target is null and the client service
            // goes in as a separate argument. It is called every time, even when clientService is
            // null.
            ActiveKeyBoard?.ShowKeyboard(null, properties, clientService);
        }
        #endregion

        #region AmountInputKeyboard

        /// <summary>
        /// A separate single instance from MoneyInputKeyboard, built with the same settings.
        /// </summary>
        static Lazy<AmountInputKeyboard> AmountInputKeyboard { get; }
            = new Lazy<AmountInputKeyboard>(() =>
            {
                var amountInputKeyboard = new AmountInputKeyboard
                {
                    OrientationBind = Orientation,
                    Orientation = Orientation.Top,
                    IsSwitchable = false,
                    CustomButtonsGroup = CustomButtonsGroup,
                    VisualStateKeyboard = VisualStateKeyboard
                };

                return amountInputKeyboard;
            });

        /// <summary>
        /// Unlike ShowMoneyInputKeyboard, this needs a text input as its target and does not pass a
        /// client service.
        /// </summary>
        public static void ShowAmountInputKeyboard(ITextInput clickedControl, Action nextCallback = null,
            Action backCallback = null, Action closeCallback = null, ImageSource logoImage = null)
        {
            var keyboardControl = AmountInputKeyboard.Value;
            if (!MainWindow.KeyboardContainer.Children.Contains(keyboardControl))
            {
                MainWindow.KeyboardContainer.Children.Add(keyboardControl);
            }

            ActiveKeyBoard = keyboardControl;

            if (clickedControl != null)
            {
                var properties = new Dictionary<string, object>
                {
                    {"nextCallback", nextCallback},
                    {"backCallback", backCallback},
                    {"closeCallback", closeCallback},
                    {"logoImage", logoImage},
                };
                ActiveKeyBoard.ShowKeyboard(clickedControl, properties);
            }
        }
        #endregion

        #region AutoCompleteKeyboard

        /// <summary>
        /// Built once, with the same settings as the other keyboards.
        /// </summary>
        static Lazy<AutoCompleteKeyboard> AutoCompleteKeyboard { get; }
            = new Lazy<AutoCompleteKeyboard>(() =>
            {
                var autoCompleteKeyboard = new AutoCompleteKeyboard
                {
                    OrientationBind = Orientation,
                    Orientation = Orientation.Top,
                    IsSwitchable = false,
                    CustomButtonsGroup = CustomButtonsGroup,
                    VisualStateKeyboard = VisualStateKeyboard
                };

                return autoCompleteKeyboard;
            });

        /// <summary>
        /// Takes one entry list per language. The lists are passed unchanged under "EntriesUA",
        /// "EntriesRU" and "EntriesEN", and the keyboard looks them up by those names.
        /// </summary>
        public static void ShowAutoCompleteKeyboard(ITextInput targetInput, IEnumerable<AutoCompleteEntry> entriesUA,
            IEnumerable<AutoCompleteEntry> entriesRU,
            IEnumerable<AutoCompleteEntry> entriesEN)
        {
            var keyboardControl = AutoCompleteKeyboard.Value;
            if (!MainWindow.KeyboardContainer.Children.Contains(keyboardControl))
            {
                MainWindow.KeyboardContainer.Children.Add(keyboardControl);
            }

            ActiveKeyBoard = keyboardControl;

            if (targetInput != null)
            {
                // The capacity of 3 matches the three entries added below.
                var properties = new Dictionary<string, object>(3)
                {
                    {"EntriesUA", entriesUA},
                    {"EntriesRU", entriesRU},
                    {"EntriesEN", entriesEN},
                };
                ActiveKeyBoard.ShowKeyboard(targetInput, properties);
            }
        }

        /// <summary>
        /// Converts each value into three language-specific entries and delegates to the overload
        /// above.
        /// </summary>
        public static void ShowAutoCompleteKeyboard(ITextInput targetInput, IEnumerable<AutoCompleteValues> entries)
        {
            // A null source becomes an empty array, so the keyboard gets three empty lists instead
            // of nulls. ToArray also makes sure the source is enumerated only once for the three
            // selections below.
            var entriesArray = entries != null ? entries.ToArray() : new AutoCompleteValues[0];
            // Each entry uses the localized name for both of its text arguments. For example, a
            // value with Id 7 and NameRu "A" becomes AutoCompleteEntry(7, "A", "A") in the second
            // list.
            ShowAutoCompleteKeyboard(targetInput,
                entriesArray.Select(o => new AutoCompleteEntry(o.Id, o.NameUa, o.NameUa)).ToArray(),
                entriesArray.Select(o => new AutoCompleteEntry(o.Id, o.NameRu, o.NameRu)).ToArray(),
                entriesArray.Select(o => new AutoCompleteEntry(o.Id, o.NameEn, o.NameEn)).ToArray());
        }
        #endregion

        #region DatePickerKeyboard

        /// <summary>
        /// The date picker is also a single lazily built keyboard with the shared settings.
        /// </summary>
        static Lazy<DatePickerKeyboard> DatePickerKeyboard { get; }
            = new Lazy<DatePickerKeyboard>(() =>
            {
                var datePickerKeyboard = new DatePickerKeyboard
                {
                    OrientationBind = Orientation,
                    Orientation = Orientation.Top,
                    IsSwitchable = false,
                    CustomButtonsGroup = CustomButtonsGroup,
                    VisualStateKeyboard = VisualStateKeyboard
                };

                return datePickerKeyboard;
            });


        /// <summary>
        /// ShowKeyboard reaches this with only the sender, so blackout dates stay null and the
        /// calendar opens in Month mode.
        /// </summary>
        public static void ShowDatePicker(ITextInput sender, ReadOnlyCollection<CalendarDateRange> blackOutDates = null, CalendarMode calendarMode = CalendarMode.Month, Action nextCallback = null, Action backCallback = null, Action closeCallback = null, ImageSource logoImage = null)
        {
            var keyboardControl = DatePickerKeyboard.Value;
            if (!MainWindow.KeyboardContainer.Children.Contains(keyboardControl))
            {
                MainWindow.KeyboardContainer.Children.Add(keyboardControl);
            }

            ActiveKeyBoard = keyboardControl;

            if (sender != null)
            {
                // BlackOutDates and CalendarMode are passed even when null or default, so the
                // keyboard always finds both keys.
                var properties = new Dictionary<string, object>
                {
                    {"BlackOutDates", blackOutDates},
                    {"CalendarMode", calendarMode},
                    {"nextCallback", nextCallback},
                    {"backCallback", backCallback},
                    {"closeCallback", closeCallback},
                    {"logoImage", logoImage},
                };
                ActiveKeyBoard.ShowKeyboard(sender, properties);
            }
        }
        #endregion

        #region PhoneNumberKeyboard

        /// <summary>
        /// Built once, with the same settings as the other keyboards.
        /// </summary>
        static Lazy<PhoneNumberKeyboard> PhoneNumberKeyboard { get; }
            = new Lazy<PhoneNumberKeyboard>(() =>
            {
                var phoneNumberKeyboard = new PhoneNumberKeyboard
                {
                    OrientationBind = Orientation,
                    Orientation = Orientation.Top,
                    IsSwitchable = false,
                    CustomButtonsGroup = CustomButtonsGroup,
                    VisualStateKeyboard = VisualStateKeyboard
                };

                return phoneNumberKeyboard;
            });

        /// <summary>
        /// Takes an IPhoneInput rather than an ITextInput.
        /// </summary>
        public static void ShowPhoneNumberKeyboard(IPhoneInput sender, Action nextCallback = null,
            Action backCallback = null, Action closeCallback = null, ImageSource logoImage = null)
        {
            // Unlike the text and number keyboards, a null sender does nothing at all. The
            // keyboard is not attached and ActiveKeyBoard keeps its previous value.
            if (sender != null)
            {
                var keyboardControl = PhoneNumberKeyboard.Value;
                if (!MainWindow.KeyboardContainer.Children.Contains(keyboardControl))
                {
                    MainWindow.KeyboardContainer.Children.Add(keyboardControl);
                }

                var properties = new Dictionary<string, object>
                {
                    {"nextCallback", nextCallback},
                    {"backCallback", backCallback},
                    {"closeCallback", closeCallback},
                    {"logoImage", logoImage},
                };

                // ActiveKeyBoard is switched only after the keyboard is attached and its options
                // are ready, and immediately before it is shown.
                ActiveKeyBoard = keyboardControl;
                ActiveKeyBoard.ShowKeyboard(sender, properties);
            }
        }
        #endregion

        #region NumKeyboardSelect

        /// <summary>
        /// Built once, with the same settings as the other keyboards.
        /// </summary>
        static Lazy<NumKeyboardSelect> NumKeyboardSelect { get; }
            = new Lazy<NumKeyboardSelect>(() =>
            {
                var numkeyboardSelect = new NumKeyboardSelect
                {
                    OrientationBind = Orientation,
                    Orientation = Orientation.Top,
                    IsSwitchable = false,
                    CustomButtonsGroup = CustomButtonsGroup,
                    VisualStateKeyboard = VisualStateKeyboard
                };

                return numkeyboardSelect;
            });

        /// <summary>
        /// Custom task num keyboard based on text mask and header concatination.
        /// Input of journal number like at train ticket and any mask choosed from genericServiceItems Search property Input
        /// </summary>
        /// <param name="sender">Needs only IsEnabled to select visual, not null control</param>
        public static void ShowNumKeyboardSelect(ITextInput sender, Action<object> nextCallback = null,
            Action backCallback = null, Action closeCallback = null, ImageSource logoImage = null,
            GenericServiceItems genericServiceItems = null)
        {
            // A null sender leaves the container and ActiveKeyBoard untouched, the same as
            // ShowPhoneNumberKeyboard.
            if (sender != null)
            {
                var keyboardControl = NumKeyboardSelect.Value;
                if (!MainWindow.KeyboardContainer.Children.Contains(keyboardControl))
                {
                    MainWindow.KeyboardContainer.Children.Add(keyboardControl);
                }

                // genericServiceItems is passed even when null. nextCallback takes an object, so
                // the keyboard hands back its own result type.
                var properties = new Dictionary<string, object>
                {
                    {"nextCallback", nextCallback},
                    {"backCallback", backCallback},
                    {"closeCallback", closeCallback},
                    {"logoImage", logoImage},
                    {"genericServiceItems", genericServiceItems},
                };

                ActiveKeyBoard = keyboardControl;
                ActiveKeyBoard.ShowKeyboard(sender, properties);
            }
        }
        #endregion

        #endregion Keyboards

        #region SmsPage

        /// <summary>
        /// Loads the generic SMS confirmation page, then overrides only the commands the caller
        /// supplied.
        /// </summary>
        public static void LoadSmsEnterPage(ICommand nextCommand = null,
            ICommand backCommand = null)
        {
            // ScreenContent is read right after this call, so the method depends on LoadPage
            // having replaced ScreenContent by the time it returns.
            LoadPage("Generic/SmsConfirm", false);

            // If LoadPage left some other content on screen, the cast gives null and the method
            // returns without touching any command.
            var smsEnterPage = ScreenContent as Dispatcher.Xaml.Generic.SmsConfirm;
            if (smsEnterPage == null)
            {
                return;
            }

            // A null command keeps whatever NextCommand the page set up for itself, rather than
            // clearing it.
            if (nextCommand != null)
            {
                smsEnterPage.NextCommand = nextCommand;
            }

            if (backCommand != null)
            {
                smsEnterPage.BackCommand = backCommand;
            }
        }

        /// <summary>
        /// Same pattern as LoadSmsEnterPage, but for the money transfers confirmation page.
        /// isBackProcess and overrideUids are forwarded to LoadPage here.
        /// </summary>
        public static void LoadMoneyTransfersSmsEnterPage(ICommand nextCommand = null, ICommand backCommand = null,
            bool showDetails = false, Dictionary<string, string> overrideUids = null, bool isBackProcess = false)
        {
            LoadPage("MoneyTransfers/SmsConfirm", isBackProcess, false, true, overrideUids);

            var smsEnterPage = ScreenContent as Dispatcher.Xaml.MoneyTransfers.SmsConfirm;
            if (smsEnterPage == null)
            {
                return;
            }

            // Unlike the commands, ShowDetails is always assigned, so omitting the argument resets
            // it to false.
            smsEnterPage.ShowDetails = showDetails;

            if (nextCommand != null)
            {
                smsEnterPage.NextCommand = nextCommand;
            }

            if (backCommand != null)
            {
                smsEnterPage.BackCommand = backCommand;
            }
        }
        #endregion

        #region PhoneEnterPages

        /// <summary>
        /// Loads the generic phone entry page and keeps the page's own commands wherever the caller
        /// passes null.
        /// </summary>
        public static void LoadPhoneEnterPage(ICommand nextCommand = null,
            ICommand backCommand = null, Dictionary<string, string> overrideUids = null, bool isBackProcess = false)
        {
            LoadPage("Generic/PhoneEnter", isBackProcess, false, true, overrideUids);

            // The cast targets PhoneEnterPage from the Generic namespace. PhoneNumberVerification
            // has its own PhoneEnter class, used by LoadFinTelNumberEnterPage.
            var phoneEnterPage = ScreenContent as Dispatcher.Xaml.Generic.PhoneEnterPage;

            if (phoneEnterPage == null)
            {
                return;
            }

            if (nextCommand != null)
            {
                phoneEnterPage.NextCommand = nextCommand;
            }

            if (backCommand != null)
            {
                phoneEnterPage.BackCommand = backCommand;
            }
        }
        #endregion

        #region EnterCardholderNamePage

        /// <summary>
        /// Uses the two-argument LoadPage form, so there are no uid overrides here.
        /// </summary>
        public static void LoadEnterCardholderNamePage(ICommand nextCommand = null, ICommand backCommand = null, bool isBackProcess = false)
        {
            LoadPage("MoneyTransfers/EnterCardholderName", isBackProcess);

            var dobEnterPage = ScreenContent as Dispatcher.Xaml.MoneyTransfers.EnterCardholderName;

            // When the expected page is not the current content, the commands are silently left
            // unset.
            if (dobEnterPage == null)
                return;

            if (nextCommand != null)
                dobEnterPage.NextCommand = nextCommand;

            if (backCommand != null)
                dobEnterPage.BackCommand = backCommand;
        }
        #endregion

        #region DateOfBirthEnterPages

        /// <summary>
        /// Loads the shared date-of-birth page for the client itself.
        /// LoadDateOfBirthRecipientEnterPage reuses the same page for the recipient.
        /// </summary>
        public static void LoadDateOfBirthEnterPage(ICommand nextCommand = null,
            ICommand backCommand = null, Dictionary<string, string> overrideUids = null, bool isBackProcess = false)
        {
            LoadPage("Generic/DateOfBirthEnter", isBackProcess, false, true, overrideUids);

            var dobEnterPage = ScreenContent as Dispatcher.Xaml.Generic.DateOfBirthEnter;

            if (dobEnterPage == null)
                return;

            if (nextCommand != null)
                dobEnterPage.NextCommand = nextCommand;

            if (backCommand != null)
                dobEnterPage.BackCommand = backCommand;
        }

        /// <summary>
        /// Loads the same date-of-birth page as above, but marked for the recipient through the
        /// header uid and a variable on the current item.
        /// </summary>
        public static void LoadDateOfBirthRecipientEnterPage(ICommand nextCommand = null,
           ICommand backCommand = null, Dictionary<string, string> overrideUids = null, bool isBackProcess = false)
        {
            // A caller-supplied dictionary is modified in place, so the caller sees the added
            // "green_header" entry after the call.
            overrideUids = overrideUids ?? new Dictionary<string, string>();
            // Overwrites any "green_header" value the caller passed, so this header uid always
            // takes effect for the recipient page.
            overrideUids["green_header"] = 3060.ToString();
            // Stored on the current client service before LoadPage runs, so the value is already
            // in place when the page is loaded.
            ModuleContext.ClientServiceManager.CurrentItem["date_of_birth"] = "date_of_birth_recipient";
            LoadPage("Generic/DateOfBirthEnter", isBackProcess, false, true, overrideUids);

            var dobEnterPage = ScreenContent as Dispatcher.Xaml.Generic.DateOfBirthEnter;

            if (dobEnterPage == null)
                return;

            if (nextCommand != null)
                dobEnterPage.NextCommand = nextCommand;

            if (backCommand != null)
                dobEnterPage.BackCommand = backCommand;
        }
        #endregion

        #region FinTelVerificationPages()

        /// <summary>
        /// Loads the phone entry page from PhoneNumberVerification. LoadFinTelVerificationPage
        /// falls back to it when no push or NFC path applies.
        /// </summary>
        public static void LoadFinTelNumberEnterPage(ICommand nextCommand = null,
             ICommand backCommand = null, Dictionary<string, string> overrideUids = null, bool isBackProcess = false)
        {
            LoadPage("PhoneNumberVerification/PhoneEnter", isBackProcess, false, true, overrideUids);

            var phoneEnterPage = ScreenContent as Dispatcher.Xaml.PhoneNumberVerification.PhoneEnter;

            if (phoneEnterPage == null)
            {
                return;
            }

            if (nextCommand != null)
            {
                phoneEnterPage.NextCommand = nextCommand;
            }

            if (backCommand != null)
            {
                phoneEnterPage.BackCommand = backCommand;
            }
        }
        #endregion

        #region ConfirmFullName

        /// <summary>
        /// Client full name confirm
        /// </summary>
        public static void LoadConfirmFullNameEnterPage(Action onNext = null, Action onBack = null,
            Dictionary<string, string> overrideUids = null, bool isBackProcess = false, bool reloadPage = true)
        {
            // reloadPage is passed straight to LoadPage. The next and back handlers are plain
            // Actions here, not ICommands.
            LoadPage("FullNameConfirm/EnterFullNamePage", isBackProcess, reloadPage, true, overrideUids);

            var enterFullNamePage = ScreenContent as Dispatcher.Xaml.FullNameConfirm.EnterFullNamePage;

            if (enterFullNamePage == null)
            {
                return;
            }

            // A null onNext leaves the page's own handler in place, which is what
            // LoadFullNameConfirmPage relies on because it passes no handlers.
            if (onNext != null)
            {
                enterFullNamePage.OnNext = onNext;
            }

            if (onBack != null)
            {
                enterFullNamePage.OnBack = onBack;
            }
        }


        /// <summary>
        /// Recipient confirm
        /// </summary>
        public static void LoadConfirmRecipientFullNameEnterPage(Action onNext = null, Action onBack = null,
            Dictionary<string, string> overrideUids = null, bool isBackProcess = false, bool reloadPage = true)
        {
            // Same as LoadConfirmFullNameEnterPage, but for the recipient page.
            LoadPage("FullNameConfirm/EnterRecipientFullName", isBackProcess, reloadPage, true, overrideUids);

            var enterFullNamePage = ScreenContent as Dispatcher.Xaml.FullNameConfirm.EnterRecipientFullName;

            if (enterFullNamePage == null)
                return;

            if (onNext != null)
                enterFullNamePage.OnNext = onNext;

            if (onBack != null)
                enterFullNamePage.OnBack = onBack;
        }
        #endregion

        #region Email enter popup

        /// <summary>
        /// The whole sequence runs inside one Run.OnUiThread delegate, so the popup is shown and
        /// wired up in a single step.
        /// </summary>
        public static void LoadEmailEnterPopup(Action<string> nextAction = null, Action backAction = null)
        {
            Run.OnUiThread(null, () =>
            {
                // This is the only box in this file shown with the fourth argument set to true.
                ShowMessageBox(new MessageBoxes.MessageBoxEmailEnter(), 60, true, true, true);

                // Reads PopupContent right after ShowMessageBox, so it relies on that call having
                // set PopupContent. Otherwise the handlers are not attached.
                var emailEnterPopup = PopupContent as MessageBoxes.MessageBoxEmailEnter;

                if (emailEnterPopup == null)
                {
                    return;
                }

                if (nextAction != null)
                {
                    emailEnterPopup.NextAction = nextAction;
                }

                if (backAction != null)
                {
                    emailEnterPopup.BackAction = backAction;
                }
            });
        }
        #endregion

        #region CheckIfRequiredConfirmClient

        /// <param name="needLoadBackPage">The page shown now is the one Back returns to from the verification: it goes on the history even in a back process</param>
        public static void LoadFinTelVerificationPage(Dictionary<string, string> overrideUids = null, bool isBackProcess = false, bool usePush = true, bool needLoadBackPage = false)
        {
            // needLoadBackPage overrides isBackProcess. For example, isBackProcess true with
            // needLoadBackPage true becomes false, so the current page goes on the history.
            isBackProcess = isBackProcess && !needLoadBackPage;
            // Takes the first service that declares the variable, even with a null value. The next
            // check then requires a non-null value, so a declared but null first service sends the
            // flow to the NFC or phone path.
            var clientService = ClientServiceManager.ClientServices
                .FirstOrDefault(x => x.Variables.HasVariable("use_push_client_identification"));
            // usePush false skips push identification entirely and goes straight to the NFC or
            // phone choice below.
            if (usePush && clientService != null && clientService.HasNotNullVariable("use_push_client_identification"))
            {
                // Three provider values have their own pages, and any other value goes to the
                // generic bank push page with that value. Each branch also needs "nfc_used" to be
                // non-null.
                switch (clientService["use_push_client_identification"] as string)
                {
                    case "monobank":
                        if (clientService != null && clientService.HasNotNullVariable("nfc_used"))
                        {
                            LoadMonoPushIdentificationPage(overrideUids, isBackProcess);
                            return;
                        }
                        break;
                    case "telriren":
                        if (clientService != null && clientService.HasNotNullVariable("nfc_used"))
                        {
                            LoadTelriRenPushIdentificationPage(overrideUids, isBackProcess);
                            return;
                        }
                        break;
                    case "brisatia":
                        if (clientService != null && clientService.HasNotNullVariable("nfc_used"))
                        {
                            LoadMelsaTiaPushIdentificationPage(overrideUids, isBackProcess);
                            return;
                        }
                        break;
                    // When "nfc_used" has no value, every branch just breaks, so control continues
                    // with the NFC or phone choice below.
                    default:
                        if (clientService != null && clientService.HasNotNullVariable("nfc_used"))
                        {
                            LoadBankPushIdentificationPage(clientService["use_push_client_identification"] as string,
                                overrideUids, isBackProcess);
                            return;
                        }
                        break;
                }
            }

            // All three conditions must hold to offer the method choice page. The prohibit
            // variable is checked across the client service context's AllVariables and counts even
            // when its value is null.
            if (AllowClientConfirmationViaNfс &&
                !ModuleContext.ClientServiceContext.AllVariables.HasVariable("prohibit_payment_confirmation_via_nfc")
                && NfcFound)
            {
                LoadChooseNumberVerificationMethodPage(overrideUids, isBackProcess);
            }
            else
            {
                // The fallback always ends with the phone number entry page, using the same uid
                // overrides and back flag.
                LoadFinTelNumberEnterPage(overrideUids: overrideUids, isBackProcess: isBackProcess);
            }
        }

        /// <summary>
        /// Passes no handlers, so the page keeps its own OnNext and OnBack.
        /// </summary>
        public static void LoadFullNameConfirmPage(Dictionary<string, string> overrideUids = null,
          bool isBackProcess = false, bool reloadPage = true)
        {
            LoadConfirmFullNameEnterPage(overrideUids: overrideUids, isBackProcess: isBackProcess,
                reloadPage: reloadPage);
        }

        public static void LoadSharePassportPage()
        {
            LoadPage("DocumentShare/SharePassportPage");
        }

        public static void LoadIbanTransfersIbanEnterPage()
        {
            LoadPage("IbanTransfers/IbanEnter");
        }

        /// <summary>
        /// Opens the IBAN transfer page that the validation asks for: the IBAN entry page, else the
        /// tax number page. Each page removes its flag when the client goes on. True when a page
        /// was loaded.
        /// </summary>
        public static bool TryLoadIbanTranfersPage(IClientService clientService)
        {
            // Only the presence of the key is checked, so a key with a null value still opens the
            // page. The IBAN entry flag is tested before the tax number flag.
            if (clientService.HasVariable(Garvifen.BusinessObjects.ValidationDataKey.IbanTransfers.NeedShowIbanEnterPage))
            {
                LoadIbanTransfersIbanEnterPage();
                return true;
            }

            if (clientService.HasVariable(Garvifen.BusinessObjects.ValidationDataKey.IbanTransfers.NeedShowTaxNumEnterPage))
            {
                LoadPage("IbanTransfers/EnterTaxNumber");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Shows the IBAN transfer popup that the validation asks for, in this order: the choice of
        /// limits, the IBAN not linked to the phone, the linked IBAN with its limits
        /// ("iban_limits_data", JSON). True when a popup was shown.
        /// </summary>
        public static bool TryLoadIbanTranfersPopups(IClientService clientService)
        {
            // ShowMessageBox is called directly here without Run.OnUiThread, so the caller must
            // already be on the UI thread.
            if (clientService.HasVariable(Garvifen.BusinessObjects.ValidationDataKey.IbanTransfers.NeedСhooseLimits))
            {
                ShowMessageBox(new Xaml.IbanTransfers.Popups.SelectLimitPopup());
                return true;
            }

            if (clientService.HasVariable(Garvifen.BusinessObjects.ValidationDataKey.IbanTransfers.IbanNotLinked))
            {
                ShowMessageBox(new Xaml.IbanTransfers.Popups.IbanNotLinkedPopup());
                return true;
            }

            // Reached only when neither flag is present. An empty or missing value falls through
            // to false.
            var limitsJson = clientService.Variables.ValueFor<string>(Garvifen.BusinessObjects.ValidationDataKey.IbanTransfers.IbanLimitsData);
            if (!string.IsNullOrEmpty(limitsJson))
            {
                // There is no try/catch around this call, so malformed JSON throws from
                // JsonConvert back to the caller and no popup is shown.
                var limits = Newtonsoft.Json.JsonConvert.DeserializeObject<Garvifen.BusinessObjects.MoneyTransfer.Iban.LinkedIbanLimitsData>(limitsJson);
                ShowMessageBox(new Xaml.IbanTransfers.Popups.IbanInfoPopup(limits));
                return true;
            }

            return false;
        }

        /// <summary>
        /// Passes no handlers to the recipient page, so it keeps its own OnNext and OnBack.
        /// </summary>
        public static void LoadConfirmRecipientFullNamePage(Dictionary<string, string> overrideUids = null,
            bool isBackProcess = false, bool reloadPage = true)
        {
            LoadConfirmRecipientFullNameEnterPage(overrideUids: overrideUids, isBackProcess: isBackProcess,
                reloadPage: reloadPage);
        }

        /// <summary>
        /// isVerified runs only when neither the phone verification nor the full name check takes
        /// over the flow. onNeedVerification is shared by both checks.
        /// </summary>
        public static void CheckIfYouNeedToVerifyClient(Action isVerified, Action onNeedVerification = null)
        {
            // During validation for a change of service, the phone check is skipped and only the
            // full name check runs.
            if (!ModuleContext.ClientServiceContext.IsValidationForChangeService)
            {
                //Если хотя бы одна из услуг требует подтверждение телефона

                if (ClientServiceManager.ClientServices.Any(
                    x => x.Variables.ValueFor("need_confirm_client") == "1" && !x.UseMaxWithoutClientConfirmation))
                {
                    //Если ни один сервис не подтверждён
                    if (ClientServiceManager.ClientServices.All(
                        x => x.Variables.ValueFor("client_confirmed") != "1"))
                    {
                        // The callback runs before the verification page is loaded. Example:
                        // service A has need_confirm_client "1" and no service has
                        // client_confirmed "1", so the callback runs and then the page loads.
                        if (onNeedVerification != null)
                            onNeedVerification();

                        // Called with every default: push identification allowed, no uid
                        // overrides, not a back process.
                        LoadFinTelVerificationPage();
                        return;
                    }
                }
            }

            // If the single-argument overload returns true, isVerified is not called, so the flow
            // stops here.
            if (CheckIfYouNeedConfirmFullName(onNeedVerification))
                return;
            
            // Reached when phone verification is not needed and the full name check let the flow
            // continue.
            if (isVerified != null)
                isVerified();
        }
        #endregion

        #region CheckIfYouNeedConfirmFullName
        /// <summary>
        /// Does the same as the tail of CheckIfYouNeedToVerifyClient, but without the phone
        /// verification step.
        /// </summary>
        public static void CheckIfYouNeedConfirmFullName(Action isVerified, Action onNeedVerification = null)
        {
            if (CheckIfYouNeedConfirmFullName(onNeedVerification))
                return;

            if (isVerified != null)
                isVerified();
        }
        #endregion
    }
}
