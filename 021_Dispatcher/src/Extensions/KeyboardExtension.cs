/*
 * Opens the on-screen keyboard that matches an input control's declared keyboard type, passing
 * through the next, back and close callbacks and a logo. Each per-type helper checks that the
 * control implements the interface its keyboard needs and logs a warning instead of showing
 * anything when it does not. The three INN regex masks are read lazily from kiosk properties, with
 * built-in defaults. ShowPayerInnKeyboard combines these parts: it builds a temporary numeric text
 * box with the masks and binds it to a user variable. It then unbinds the box on whichever
 * callback ends the keyboard. Two helpers raise synthetic left mouse button events on an element.
 */
using Dispatcher.Commands;
using Dispatcher.Controls.Inputs;
using Dispatcher.Helpers;
using Interfaces.UI.Interfaces;
using log4net;
using Garvifen.BusinessObjects.Enums;
using Garvifen.BusinessObjects.GenericPageProperties;
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Utilities;
using Utilities.ExtensionHelpers;
using VariableType = Garvifen.BusinessObjects.VariableType;
using Uids = Garvifen.BusinessObjects.Uids;
using IDBKioskData = Interfaces.DB.IDBKioskData;
using KioskPropertyKeys = Interfaces.DB.Enums.KioskPropertyKeys;
using IPhoneInput = Interfaces.UI.Interfaces.IPhoneInput;
using BaseType = Garvifen.BusinessObjects.Enums.KeyboardType;

namespace Dispatcher.Extensions
{
    public static class KeyboardExtension
    {
        private static readonly ILog Logger = LogManager.GetLogger("KeyboardExtension");
        /// <summary>
        /// Resolved once when the class is first used; all three mask getters read kiosk properties
        /// through it.
        /// </summary>
        private static readonly IDBKioskData _dbKioskData = DependencyManager.Resolve<IDBKioskData>();
        /// <summary>
        /// Mask caches; null or empty means not loaded yet.
        /// </summary>
        private static string _innFullMask;
        private static string _innCompleteMask;
        private static string _innProcessMask;

        public static string InnFullMask
        {
            get
            {
                // Once a getter has run, the cache holds either a non-empty kiosk mask or the
                // non-empty default, so the kiosk property is read only on the first access.
                if (!string.IsNullOrEmpty(_innFullMask))
                    return _innFullMask;

                var kioskMask = _dbKioskData.GetKioskProperty(KioskPropertyKeys.InnFullMask);
                // The default accepts exactly 12 digits.
                _innFullMask = string.IsNullOrEmpty(kioskMask) ? @"^\d{12}$" : kioskMask;
                return _innFullMask;
            }
        }

        public static string InnCompleteMask
        {
            get
            {
                if (!string.IsNullOrEmpty(_innCompleteMask))
                    return _innCompleteMask;

                var kioskMask = _dbKioskData.GetKioskProperty(KioskPropertyKeys.InnCompleteMask);
                // The default accepts 8 to 12 digits: "12345678" matches, "1234567" does not.
                _innCompleteMask = string.IsNullOrEmpty(kioskMask) ? @"^\d{8,12}$" : kioskMask;
                return _innCompleteMask;
            }
        }

        public static string InnProcessMask
        {
            get
            {
                if (!string.IsNullOrEmpty(_innProcessMask))
                    return _innProcessMask;

                var kioskMask = _dbKioskData.GetKioskProperty(KioskPropertyKeys.InnProccessMask);
                // The default accepts 0 to 12 digits, so an empty box and any partial entry up to
                // 12 digits match while the user is still typing.
                _innProcessMask = string.IsNullOrEmpty(kioskMask) ? @"^\d{0,12}$" : kioskMask;
                return _innProcessMask;
            }
        }

        /// <summary>
        /// Shows the text keyboard with the password flag off; only ITextInput controls are
        /// supported.
        /// </summary>
        private static void ShowTextKeyboard(IBaseInput input, Action nextCallback = null,
            Action backCallback = null, Action closeCallback = null, ImageSource logoImage = null)
        {
            if (input is ITextInput textInput)
            {
                UIDispatcher.ShowTextKeyboard(textInput, false,
                    nextCallback: nextCallback, backCallback: backCallback,
                    closeCallback: closeCallback, logoImage: logoImage);
            }
            else
                Logger.WarnFormat("Клавиатура типа Text не поддерживается для контрола {0}", input);
        }

        private static void ShowDatePicker(IBaseInput input, Action nextCallback = null,
            Action backCallback = null, Action closeCallback = null, ImageSource logoImage = null)
        {
            // A date picker is shown only for ITextInput controls, the same requirement as the
            // text keyboards.
            if (input is ITextInput datePicker)
            {
                UIDispatcher.ShowDatePicker(datePicker, nextCallback: nextCallback, backCallback: backCallback,
                    closeCallback: closeCallback, logoImage: logoImage);
            }
            else
                Logger.WarnFormat("Клавиатура типа DatePicker не поддерживается для контрола {0}", input);
        }

        private static void ShowNumberKeyboard(IBaseInput input, Action nextCallback = null,
            Action backCallback = null, Action closeCallback = null, ImageSource logoImage = null)
        {
            if (input is ITextInput numberInput)
            {
                UIDispatcher.ShowNumberKeyboard(numberInput, nextCallback: nextCallback, backCallback: backCallback,
                    closeCallback: closeCallback, logoImage: logoImage);
            }
            else
                Logger.WarnFormat("Клавиатура типа Number не поддерживается для контрола {0}", input);
        }

        /// <summary>
        /// Same as the text keyboard except the flag passed is true, which selects password mode.
        /// </summary>
        private static void ShowPasswordKeyboard(IBaseInput input, Action nextCallback = null,
            Action backCallback = null, Action closeCallback = null, ImageSource logoImage = null)
        {
            if (input is ITextInput numberInput)
            {
                UIDispatcher.ShowTextKeyboard(numberInput, true,
                    nextCallback: nextCallback, backCallback: backCallback,
                    closeCallback: closeCallback, logoImage: logoImage);
            }
            else
                Logger.WarnFormat("Клавиатура типа Text не поддерживается для контрола {0}", input);
        }

        private static void ShowPhoneKeyboard(IBaseInput input, Action nextCallback = null,
            Action backCallback = null, Action closeCallback = null, ImageSource logoImage = null)
        {
            // Unlike the other helpers, this one needs IPhoneInput rather than ITextInput.
            if (input is IPhoneInput phoneInput)
            {
                UIDispatcher.ShowPhoneNumberKeyboard(phoneInput, nextCallback: nextCallback, backCallback: backCallback,
                    closeCallback: closeCallback, logoImage: logoImage);
            }
            else
                Logger.WarnFormat("Клавиатура типа Phone не поддерживается для контрола {0}", input);
        }

        /// <summary>
        /// The next callback here takes an object argument, and the service items are passed on to
        /// the selection keyboard.
        /// </summary>
        private static void ShowNumKeyboardSelect(IBaseInput input, Action<object> nextCallback = null,
            Action backCallback = null, Action closeCallback = null, ImageSource logoImage = null,
            GenericServiceItems genericServiceItems = null)
        {
            if (input is ITextInput datagridInput)
            {
                UIDispatcher.ShowNumKeyboardSelect(datagridInput, nextCallback: nextCallback, backCallback: backCallback,
                    closeCallback: closeCallback, logoImage: logoImage, genericServiceItems: genericServiceItems);
            }
            else
                Logger.WarnFormat("Клавиатура типа NumberWithSelect не поддерживается для контрола {0}", input);
        }

        private static void ShowAmountInputKeyboard(IBaseInput input, Action nextCallback = null,
            Action backCallback = null, Action closeCallback = null, ImageSource logoImage = null)
        {
            if (input is ITextInput textInput)
            {
                UIDispatcher.ShowAmountInputKeyboard(textInput, nextCallback: nextCallback,
                    backCallback: backCallback,
                    closeCallback: closeCallback, logoImage: logoImage);
            }
            else
                Logger.WarnFormat("Клавиатура типа AmountInputKeyboard не поддерживается для контрола {0}", input);
        }

        /// <summary>
        /// Chooses a helper by input.InputType. A null input or the None type shows nothing, and a
        /// type with no case only logs a warning.
        /// </summary>
        public static void ShowKeyboard(this IBaseInput input, Action nextCallback = null,
            Action backCallback = null, Action closeCallback = null, ImageSource logoImage = null, 
            Action<object> onNext = null, GenericServiceItems genericServiceItems = null)
        {
            if (input == null)
                return;

            switch (input.InputType)
            {
                case BaseType.None:
                    {
                        return;
                    }
                case BaseType.Text:
                    {
                        ShowTextKeyboard(input, nextCallback, backCallback, closeCallback, logoImage);
                        return;
                    }
                case BaseType.DatePicker:
                    {
                        ShowDatePicker(input, nextCallback, backCallback, closeCallback, logoImage);
                        return;

                    }
                case BaseType.Number:
                    {
                        ShowNumberKeyboard(input, nextCallback, backCallback, closeCallback, logoImage);
                        return;
                    }
                case BaseType.TextPassword:
                    {
                        ShowPasswordKeyboard(input, nextCallback, backCallback, closeCallback, logoImage);
                        return;
                    }
                case BaseType.Phone:
                    {
                        ShowPhoneKeyboard(input, nextCallback, backCallback, closeCallback, logoImage);
                        return;
                    }

                case BaseType.NumberWithSelect:
                    {
                        // Only this branch uses onNext and genericServiceItems, and it ignores
                        // nextCallback; every other branch ignores onNext.
                        ShowNumKeyboardSelect(input, onNext, backCallback, closeCallback, logoImage, genericServiceItems);
                        return;
                    }
                case BaseType.AmountInputKeyboard:
                    {
                        ShowAmountInputKeyboard(input, nextCallback, backCallback, closeCallback, logoImage);
                        return;
                    }
                default:
                    Logger.Warn("Поддержка заданого вида клавиатуры не реализована"); break;
            }
        }

        /// <summary>
        /// Raises a synthetic left-button MouseUp routed event with timestamp 0 on the element
        /// itself. Handlers for MouseUp run as if released there, with no MouseDown before it.
        /// </summary>
        public static void SimulateMouseClick(this UIElement element)
        {
            var mouseButtonEventArgs = new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, MouseButton.Left)
            {
                RoutedEvent = Mouse.MouseUpEvent,
                Source = element,
            };

            element.RaiseEvent(mouseButtonEventArgs);
        }

        /// <summary>
        /// The MouseDown counterpart of SimulateMouseClick, with the same button, timestamp and
        /// source.
        /// </summary>
        public static void SimulateMouseDownClick(this UIElement element)
        {
            var mouseButtonEventArgs = new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, MouseButton.Left)
            {
                RoutedEvent = Mouse.MouseDownEvent,
                Source = element,
            };

            element.RaiseEvent(mouseButtonEventArgs);
        }

        /// <summary>
        /// The current service supplies optional per-service masks, and the kiosk-wide masks fill
        /// in any that it lacks.
        /// </summary>
        public static void ShowPayerInnKeyboard(string propertyName = "payer_inn", Action nextCallback = null, Action backCallback = null, Action closeCallback = null, ImageSource logoImage = null)
        {
            var service = Context.ModuleContext.ClientServiceManager.CurrentItem;
            var input = new ExtTextBox
            {
                Tag = Context.ModuleContext.LanguageContext.Translate(Uids.InnLabelText),
                LabelText = Context.ModuleContext.LanguageContext.Translate(Uids.InputPayersInn),
                FullMask = service.ValueForOrDefault("inn_full_mask", InnFullMask),
                CompleteMask = service.ValueForOrDefault("inn_complete_mask", InnCompleteMask),
                ProcessMask = service.ValueForOrDefault("inn_process_mask", InnProcessMask),
                InputType = BaseType.Number,
            };
            // The indexer path "[payer_inn]" makes the box read and write
            // UserVariables["payer_inn"] on every text change, not only when focus is lost.
            var binding = new Binding
            {
                Path = new PropertyPath("[" + propertyName + "]"),
                Source = Context.ModuleContext.ClientServiceContext.UserVariables,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
            BindingOperations.SetBinding(input, System.Windows.Controls.TextBox.TextProperty, binding);

            // With no caller-supplied next action, Next runs the Validate window command.
            nextCallback ??= () => WindowCommands.Validate.Execute(null);

            // Each exit path clears the Text binding before running its callback, so later edits
            // to the temporary box no longer reach the user variables.
            Action<Action> baseCallback = (Action callback) =>
            {
                BindingOperations.ClearBinding(input, System.Windows.Controls.TextBox.TextProperty);
                callback?.Invoke();
            };

            // All three callbacks are wrapped, so leaving the keyboard by next, back or close each
            // clears the binding.
            input.ShowKeyboard(() => baseCallback(nextCallback), () => baseCallback(backCallback), () => baseCallback(closeCallback), logoImage);
        }
    }
}
