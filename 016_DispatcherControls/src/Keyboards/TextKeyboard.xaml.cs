/*
 * An on-screen text keyboard that routes button clicks to an attached IBaseInput and keeps the
 * shift, caps-lock, number-view and language state for its keys. Letter keys, named control
 * buttons and RepeatButtons with TextBlock content are told apart in one bubbling click handler.
 * Shift is recalculated from TargetIsEmpty, TargetIsNewWord, AutoShift and CapsLocked. The result
 * is published, together with the culture and number view, through TextKeyboardButton attached
 * properties set on this control. The language key cycles through the registered keyboard
 * cultures, skipping any added to a per-instance restricted set. Changing the culture also raises
 * CultureChanged.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Dispatcher.Controls.Base;
using Dispatcher.Controls.Buttons.Keyboard;
using Interfaces.Language;
using Interfaces.UI.Interfaces;
using Utilities;

namespace Dispatcher.Controls.Keyboards
{
    public class TextKeyboard : BaseControl
    {
        /// <summary>
        /// Cultures that this keyboard instance refuses to switch to; AllowedCultures subtracts
        /// this set from the registered cultures.
        /// </summary>
        private readonly HashSet<CultureInfo> restrictedCultures = new HashSet<CultureInfo>();

        public TextKeyboard()
        {
            this.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(TextKeyboardButtonClicked));
        }

        private void TextKeyboardButtonClicked(object sender, RoutedEventArgs routedEventArgs)
        {
            // TextKeyboardButton is checked first, so a letter key is always appended as text and
            // its Name is never compared with the control-button names below.
            var button = routedEventArgs.OriginalSource as TextKeyboardButton;
            if (button != null)
            {
                AddContent(button.Content);
                return;
            }

            if (routedEventArgs.OriginalSource is FrameworkElement)
            {
                var source = (FrameworkElement)routedEventArgs.OriginalSource;
                // Backspace, the number/letter view toggle and the language key are recognised by
                // element name, not by type.
                switch (source.Name)
                {
                    case "BackspaceButton":
                        ClearLast();
                        return;
                    case "NumberViewChanger":
                        // The number view is toggled by reading the attached flag stored on this
                        // keyboard and writing back its inverse.
                        bool b = TextKeyboardButton.GetIsNumberView(this);
                        SetNumberView(!b);
                        return;
                    case "LanguageChanger":
                        ChangeLanguageToNext();
                        return;
                }
                // Any other RepeatButton contributes text only when its Content is a TextBlock,
                // and that TextBlock's Text is appended; other clicks fall through unused.
                var content = (routedEventArgs.OriginalSource as RepeatButton)?.Content;

                TextBlock textBlock = content as TextBlock;
                if (textBlock != null)
                {
                    AppendButtonText(textBlock.Text);
                }
            }
        }

        public void SetNumberView(bool value)
        {
            TextKeyboardButton.SetIsNumberView(this, value);
        }

        private static ILanguageContext languageContext;

        public static ILanguageContext LanguageContext
        {
            // Resolved lazily on first access and kept in a static field, so every TextKeyboard
            // instance shares one language context.
            get { return languageContext ?? (languageContext = DependencyManager.Resolve<ILanguageContext>()); }
        }

        public event EventHandler LayoutChanged;

        public void OnLayoutChanged()
        {
            EventHandler handler = LayoutChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public static readonly DependencyProperty CultureProperty = DependencyProperty.Register("Culture", typeof(CultureInfo),
            typeof(TextKeyboard), new PropertyMetadata(CultureInfo.CurrentUICulture, PropertyChangedCallback, CoerceValueCallback));

        public static readonly DependencyProperty AutoShiftProperty = DependencyProperty.Register("AutoShift", typeof(bool),
            typeof(TextKeyboard), new PropertyMetadata(false, PropertyChangedCallback));

        public static readonly DependencyProperty CapsLockedProperty = DependencyProperty.Register("CapsLocked", typeof(bool),
            typeof(TextKeyboard), new PropertyMetadata(false, PropertyChangedCallback));

        public static readonly DependencyProperty TargetIsEmptyProperty = DependencyProperty.Register("TargetIsEmpty", typeof(bool),
            typeof(TextKeyboard), new PropertyMetadata(false, TargetIsEmptyPropertyChangedCallback));

        public static readonly DependencyProperty TargetIsNewWordProperty = DependencyProperty.Register("TargetIsNewWord", typeof(bool),
            typeof(TextKeyboard), new PropertyMetadata(false, TargetIsNewWordPropertyChangedCallback));

        /// <summary>
        /// An attached, inheriting property: a value set on an ancestor flows down to descendant
        /// elements unless one of them overrides it.
        /// </summary>
        public static readonly DependencyProperty AllowedSymbolsProperty = DependencyProperty.RegisterAttached("AllowedSymbols",
            typeof(ICollection<char>), typeof(TextKeyboard),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits, PropertyChangedCallback));

        public static ICollection<char> GetAllowedSymbols(DependencyObject element)
        {
            return (ICollection<char>)element.GetValue(AllowedSymbolsProperty);
        }

        public static void SetAllowedSymbols(DependencyObject element, ICollection<char> value)
        {
            element.SetValue(AllowedSymbolsProperty, value);
        }

        public bool TargetIsEmpty
        {
            get { return (bool)GetValue(TargetIsEmptyProperty); }
            set { SetValue(TargetIsEmptyProperty, value); }
        }

        public bool TargetIsNewWord
        {
            get { return (bool)GetValue(TargetIsNewWordProperty); }
            set { SetValue(TargetIsNewWordProperty, value); }
        }

        public bool AutoShift
        {
            get { return (bool)GetValue(AutoShiftProperty); }
            set { SetValue(AutoShiftProperty, value); }
        }

        public bool CapsLocked
        {
            get { return (bool)GetValue(CapsLockedProperty); }
            set { SetValue(CapsLockedProperty, value); }
        }

        private static void TargetIsEmptyPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var control = dependencyObject as TextKeyboard;
            if (control != null)
            {
                // An empty target re-evaluates shift through ResetShift, so the first character of
                // an empty field can be capitalised.
                control.ResetShift();
            }
        }

        private static void TargetIsNewWordPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var control = dependencyObject as TextKeyboard;
            if (control != null)
            {
                // Shift is on when AutoShift is enabled and the caret starts a new word, or when
                // caps lock is on. For example, with AutoShift true, TargetIsNewWord true and
                // CapsLocked false, IsCapsed becomes true.
                control.IsCapsed = (control.AutoShift && control.TargetIsNewWord) || control.CapsLocked;
            }
        }

        private static object CoerceValueCallback(DependencyObject dependencyObject, object baseValue)
        {
            // Null is never stored as the culture; it falls back to the shared language context's
            // current culture.
            if (baseValue == null)
            {
                return LanguageContext.Culture;
            }
            return baseValue;
        }

        public void ResetShift()
        {
            // This rule ignores AutoShift and TargetIsNewWord. For example, with a non-empty
            // target and caps lock off, IsCapsed becomes false.
            IsCapsed = TargetIsEmpty || CapsLocked;
        }

        public static readonly DependencyProperty AttachedControlProperty =
            DependencyProperty.Register("AttachedControl", typeof(IBaseInput), typeof(TextKeyboard), new PropertyMetadata(null, PropertyChangedCallback));

        public CultureInfo Culture
        {
            get { return (CultureInfo)GetValue(CultureProperty); }
            set { SetValue(CultureProperty, value); }
        }

        public IBaseInput AttachedControl
        {
            get { return (IBaseInput)GetValue(AttachedControlProperty); }
            set { SetValue(AttachedControlProperty, value); }
        }

        public event EventHandler CultureChanged;

        void OnCultureChanged(CultureInfo culture)
        {
            // The culture itself is passed as the sender and the event arguments are null, so
            // handlers must read the new culture from the sender parameter.
            if (CultureChanged != null)
                CultureChanged(culture, null);
        }

        private void ClearLast()
        {
            if (AttachedControl != null)
            {
                AttachedControl.ClearLast();
            }
        }

        private void AppendButtonText(string text)
        {
            if (AttachedControl != null)
            {
                AttachedControl.Add(text);
            }
        }

        private void AddContent(object content)
        {
            // The cast assumes a TextKeyboardButton's Content is a string.
            var value = (string)content;

            if (AttachedControl != null)
            {
                AttachedControl.Add(value);
            }
        }


        public static readonly DependencyProperty IsCapsedProperty =
            DependencyProperty.Register("IsCapsed", typeof(bool), typeof(TextKeyboard), new PropertyMetadata(false, PropertyChangedCallback));

        public bool IsCapsed
        {
            get { return (bool)GetValue(IsCapsedProperty); }
            set { SetValue(IsCapsedProperty, value); }
        }

        public void ChangeLanguageToNext()
        {
            var cultures = AllowedCultures;
            // Moves to the following allowed culture and wraps at the end. For example, with three
            // allowed cultures and the current one at index 2, nextIndex is (2+1)%3 = 0.
            int index = Array.IndexOf(cultures, Culture);
            if (index != -1)
            {
                int nextIndex = (index + 1) % cultures.Length;
                Culture = cultures[nextIndex];
            }
            else
            {
                // When the current culture is not in the allowed list, for instance because it was
                // just restricted, the first allowed culture is chosen. If none remain,
                // FirstOrDefault yields null and the coerce callback turns that into the language
                // context's culture.
                Culture = cultures.FirstOrDefault();
            }
        }

        protected CultureInfo[] AllowedCultures
        {
            // Recomputed on every read. Except keeps the registered order, drops duplicates and
            // removes restricted cultures.
            get { return LanguageContext.RegisteredKeyboardCultures.Except(restrictedCultures).ToArray(); }
        }

        public void ChangeRestrictedCulture(CultureInfo culture, bool allow)
        {
            if (allow)
            {
                // Because the set is a HashSet, allowing a culture that was never restricted, or
                // restricting one twice, leaves it unchanged.
                restrictedCultures.Remove(culture);
            }
            else
            {
                restrictedCultures.Add(culture);
            }
            // If the active culture has just become restricted, it is no longer in
            // AllowedCultures, so ChangeLanguageToNext falls to its first-allowed branch.
            if (restrictedCultures.Contains(Culture)) ChangeLanguageToNext();
        }

        public void ChangeRestrictedCulture(string culture, bool allow)
        {
            // CultureInfo.GetCultureInfo throws CultureNotFoundException for a name it does not
            // recognise, so an invalid string never reaches the restricted set.
            var realCulture = CultureInfo.GetCultureInfo(culture);
            ChangeRestrictedCulture(realCulture, allow);
        }

        static TextKeyboard()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TextKeyboard), new FrameworkPropertyMetadata(typeof(TextKeyboard)));
        }

        public override void OnPropertyUpdated(DependencyPropertyChangedEventArgs args)
        {
            // Properties are matched by registered name. Only culture and shift changes are pushed
            // to the keys, and the base OnPropertyUpdated is not called here.
            switch (args.Property.Name)
            {
                case "Culture":
                    TextKeyboardButton.SetCulture(this, Culture);
                    OnCultureChanged(Culture);
                    break;
                case "IsCapsed":
                case "CapsLocked":
                    // Keys show shifted when either the computed shift or caps lock is on, so
                    // turning caps lock off still leaves keys shifted while IsCapsed is true.
                    TextKeyboardButton.SetIsShifted(this, IsCapsed || CapsLocked);
                    break;
            }
        }
    }
}
