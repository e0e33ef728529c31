/*
 * Displays masked, digit-oriented input as a label that wraps onto two lines and reports progress.
 * Setting DisplayPattern derives a MaskedTextProvider mask, which rebuilds the provider and
 * re-adds the current content. Text, Add, ClearLast and ClearAll feed characters through the
 * provider, and Add first checks the prospective raw text against ProcessMask. Each content change
 * flows through OnContentChanged. It mirrors Content into Text, splits it into LineOne and LineTwo
 * at the effective inline width, recomputes where each line's non-digit tail starts, and updates
 * IsComplete against CompleteMask. Progress is reported through the bubbling Completed routed
 * event, the CLR progress events and HasError.
 */
using Dispatcher.Controls.Base;
using Dispatcher.Controls.Helpers;
using Interfaces.UI.Interfaces;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Utilities;

namespace Dispatcher.Controls.Inputs
{
    public class IbanInput : BaseLabel, IIbanInput, INotifyPropertyChanged
    {
        /// <summary>
        /// Null while Mask is empty; Add and the clear methods then write values straight into
        /// Content instead of going through a mask.
        /// </summary>
        private MaskedTextProvider _provider;
        private const int DefaultMaxCharsInline = 22;
        /// <summary>
        /// Index at which OnContentChanged splits Text into LineOne and LineTwo. It equals
        /// MaxCharsInline, or one more when the pattern has a space exactly at that index (see
        /// UpdateMaxCharsInline).
        /// </summary>
        private int _effectiveMaxCharsInline = DefaultMaxCharsInline;
        /// <summary>
        /// Prompt character for unfilled provider positions, so empty slots appear as this dot in
        /// the display string.
        /// </summary>
        private char maskChar = '•';

        #region Dependency Properties

        public int MaxCharsInline
        {
            get { return (int)GetValue(MaxCharsInlineProperty); }
            set { SetValue(MaxCharsInlineProperty, value); }
        }

        /// <summary>
        /// Changing Mask rebuilds the provider through OnMaskChanged.
        /// </summary>
        public static readonly DependencyProperty MaskProperty = DependencyProperty.Register(nameof(Mask), typeof(string), typeof(IbanInput), new PropertyMetadata(string.Empty, OnMaskChanged));

        public string? Mask
        {
            get { return (string?)GetValue(MaskProperty); }
            set { SetValue(MaskProperty, value); }
        }

        /// <summary>
        /// Regex checked in Add against the raw text entered so far plus the new characters. It is
        /// matched with Regex.IsMatch, so it is not anchored unless the pattern itself is.
        /// </summary>
        public static readonly DependencyProperty ProcessMaskProperty =
            DependencyProperty.Register("ProcessMask", typeof(string), typeof(IbanInput), new UIPropertyMetadata(string.Empty));

        /// <summary>
        /// Source of Mask: its change handler converts the pattern into a provider mask and assigns
        /// Mask.
        /// </summary>
        public static readonly DependencyProperty DisplayPatternProperty = DependencyProperty.Register(nameof(DisplayPattern), typeof(string), typeof(IbanInput), new PropertyMetadata(string.Empty, OnDisplayPatternChanged));

        /// <summary>
        /// Regex that the raw provider text must match for IsComplete to be true.
        /// </summary>
        public static readonly DependencyProperty CompleteMaskProperty =
            DependencyProperty.Register("CompleteMask", typeof(string), typeof(IbanInput), new UIPropertyMetadata(string.Empty));

        public static readonly DependencyProperty FullMaskProperty =
            DependencyProperty.Register("FullMask", typeof(string), typeof(IbanInput), new UIPropertyMetadata(string.Empty));

        /// <summary>
        /// Binds two-way and pushes to the source on every change. Its callback rebuilds the input
        /// from the new value unless that value is the very object just copied from Content.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(IbanInput),
            new FrameworkPropertyMetadata(string.Empty,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal,
                TextChangedCallback,
                null,
                false,
                UpdateSourceTrigger.PropertyChanged));

        /// <summary>
        /// A change only recomputes the split width; existing lines are re-split on the next
        /// content change.
        /// </summary>
        public static readonly DependencyProperty MaxCharsInlineProperty = DependencyProperty.Register(nameof(MaxCharsInline), typeof(int), typeof(IbanInput), new PropertyMetadata(DefaultMaxCharsInline, OnMaxCharsInlineChanged));

        /// <summary>
        /// Raw provider text without literals or prompt characters, since the provider is built
        /// with IncludeLiterals and IncludePrompt off.
        /// </summary>
        public static readonly DependencyProperty TextWithoutMaskProperty =
            DependencyProperty.Register("TextWithoutMask", typeof(string), typeof(IbanInput), new PropertyMetadata(string.Empty));

        /// <summary>
        /// First display line: Text up to the effective inline width.
        /// </summary>
        public static readonly DependencyProperty LineOneProperty = DependencyProperty.Register(
            nameof(LineOne), 
            typeof(string),
            typeof(IbanInput), 
            new FrameworkPropertyMetadata(
                string.Empty,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal,
                PropertyChangedCallback,
                null,
                false,
                UpdateSourceTrigger.PropertyChanged));

        public string? LineOne
        {
            get { return (string?)GetValue(LineOneProperty); }
            set { SetValue(LineOneProperty, value); }
        }

        /// <summary>
        /// Remainder of Text beyond the effective inline width; empty when Text fits on one line.
        /// </summary>
        public static readonly DependencyProperty LineTwoProperty = DependencyProperty.Register(
            nameof(LineTwo),
            typeof(string),
            typeof(IbanInput),
            new FrameworkPropertyMetadata(
                string.Empty,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal,
                PropertyChangedCallback,
                null,
                false,
                UpdateSourceTrigger.PropertyChanged));

        public string? LineTwo
        {
            get { return (string?)GetValue(LineTwoProperty); }
            set { SetValue(LineTwoProperty, value); }
        }

        /// <summary>
        /// LineTwo counterparts of PatternLength and PatternStartPosition, set by
        /// UpdatePatternLength.
        /// </summary>
        public static readonly DependencyProperty PatternLengthLineTwoProperty = DependencyProperty.Register(
           nameof(PatternLengthLineTwo),
           typeof(int),
           typeof(BaseLabel),
           new PropertyMetadata(
               0,
               PropertyChangedCallback));

        public int PatternLengthLineTwo
        {
            get { return (int)GetValue(PatternLengthLineTwoProperty); }
            set { SetValue(PatternLengthLineTwoProperty, value); }
        }

        public static readonly DependencyProperty PatternStartPositionLineTwoProperty = DependencyProperty.Register(
            nameof(PatternStartPositionLineTwo),
            typeof(int),
            typeof(BaseLabel),
            new PropertyMetadata(
                0, 
                PropertyChangedCallback));

        public int PatternStartPositionLineTwo
        {
            get { return (int)GetValue(PatternStartPositionLineTwoProperty); }
            set { SetValue(PatternStartPositionLineTwoProperty, value); }
        }

        #endregion
        #region Routed Events

        /// <summary>
        /// Bubbles up from the control and is raised whenever an Add fills the mask.
        /// </summary>
        public static readonly RoutedEvent CompletedEvent = EventManager.RegisterRoutedEvent("Completed", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(IbanInput));

        public event RoutedEventHandler Completed
        {
            add { AddHandler(CompletedEvent, value); }
            remove { RemoveHandler(CompletedEvent, value); }
        }

        protected RoutedEventArgs RaiseCompletedEvent()
        {
            return RaiseCompletedEvent(this);
        }
        /// <summary>
        /// Returns null for a null target. Otherwise it returns the args after raising, so a caller
        /// can inspect them, for example Handled.
        /// </summary>
        internal static RoutedEventArgs RaiseCompletedEvent(DependencyObject target)
        {
            if (target == null)
            {
                return null;
            }

            var args = new RoutedEventArgs
            {
                RoutedEvent = CompletedEvent
            };

            RoutedEventHelper.RaiseEvent(target, args);
            return args;
        }

        #endregion
        #region Events

        /// <summary>
        /// Raised after each content change, once Text, the lines, the pattern positions and
        /// IsComplete are updated.
        /// </summary>
        public event DependencyPropertyChangedEventHandler? ContentChanged;

        /// <summary>
        /// CLR events invoked with default args; they carry no old or new value.
        /// </summary>
        public event DependencyPropertyChangedEventHandler? InputIncompleteEvent;
        public event DependencyPropertyChangedEventHandler? InputInProcessEvent;
        public event DependencyPropertyChangedEventHandler? InputErrorEvent;

        public string Text
        {
            // Null and empty stored values both read as an empty string.
            get { return (string.IsNullOrEmpty(GetValue(TextProperty)?.ToString()) ? string.Empty : (string)GetValue(TextProperty)!); }
            set
            {
                // A null assignment is ignored rather than clearing; ClearAll empties the input.
                if (value is null)
                {
                    return;
                }

                // The value is not stored in TextProperty directly. It goes through the mask, and
                // OnContentChanged then updates TextProperty from Content.
                SetTextValue(value);
            }
        }

        public bool IsEmpty
        {
            get { return string.IsNullOrEmpty(Text); }
        }

        /// <summary>
        /// Explicit interface member forwarding to the element's own Tag.
        /// </summary>
        object IBaseInput.Tag
        {
            get { return Tag; }
            set { Tag = value; }
        }

        #endregion

        static IbanInput()
        {
            // Routes this control's Content changes to OnContentChanged, which keeps Text and the
            // lines in step with Content.
            ContentProperty.OverrideMetadata(typeof(IbanInput), new FrameworkPropertyMetadata(string.Empty, OnContentChanged));
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // Default Tag applied only when nothing assigned one before initialization.
            if (Tag is null)
            {
                Tag = 1257;
            }
        }

        private static void OnContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is IbanInput input)
            {
                // Setting TextProperty to the same object as Content makes TextChangedCallback see
                // equal references and skip, so the content is not re-added.
                input.SetValue(TextProperty, input.Content);

                // Example: with width 22 and a 33-character Text, LineOne gets characters 0–21 and
                // LineTwo the remaining 11. With a 20-character Text, LineOne holds all of it and
                // LineTwo is empty.
                var maxChars = input._effectiveMaxCharsInline;
                var complexText = maxChars < input.Text.Length;
                input.LineOne = input.Text.Substring(0, complexText ? maxChars : input.Text.Length);
                if (complexText) input.LineTwo = input.Text.Substring(maxChars, input.Text.Length - maxChars);
                else input.LineTwo = string.Empty;
                input.UpdatePatternLength();

                input.NotifyPropertyChanged(nameof(input.Text));

                input.UpdateIsComplete();

                if (input.ContentChanged != null)
                {
                    var args = new DependencyPropertyChangedEventArgs(ContentProperty, e.OldValue, e.NewValue);
                    input.ContentChanged.Invoke(input, args);
                }
            }
        }

        /// <summary>
        /// Finds, for each line, the index just after its last digit; for example LineOne "12 34••"
        /// gives start 5. For line one the length runs to the end of the whole Text, so it also
        /// spans LineTwo, while LineTwo's length covers only its own tail. A line without digits
        /// starts at 0.
        /// </summary>
        private void UpdatePatternLength()
        {
            var text = Text;
            if (!string.IsNullOrEmpty(text))
            {
                // Position after the last digit in LineOne
                var patternStartPosition = 0;
                for (var i = LineOne.Length - 1; i >= 0; i--)
                {
                    if (char.IsDigit(LineOne[i]))
                    {
                        patternStartPosition = i + 1;
                        break;
                    }
                }
                PatternStartPosition = patternStartPosition;
                PatternLength = text.Length - patternStartPosition;

                // Position after the last digit in LineTwo
                patternStartPosition = 0;
                for (var i = LineTwo.Length - 1; i >= 0; i--)
                {
                    if (char.IsDigit(LineTwo[i]))
                    {
                        patternStartPosition = i + 1;
                        break;
                    }
                }
                PatternStartPositionLineTwo = patternStartPosition;
                PatternLengthLineTwo = LineTwo.Length - patternStartPosition;
            }
            else
            {
                // Empty Text resets all four positions.
                PatternLength = 0;
                PatternStartPosition = 0;
                PatternStartPositionLineTwo = 0;
                PatternLengthLineTwo = 0;
            }
        }

        private void SetTextValue(string value)
        {
            // Clearing first means the new value replaces the current input rather than appending
            // to it.
            ClearAll();
            Add(value);

            UpdateIsComplete();
        }

        private static void TextChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Null new values are ignored, matching the Text setter.
            if (d is IbanInput input && e.NewValue is not null && input.Content != e.NewValue)
            {
                input.SetTextValue(e.NewValue.ToString()!);
            }
        }

        /// <summary>
        /// Removes the last entered character; without a provider it clears everything instead.
        /// </summary>
        public void ClearLast()
        {
            if (_provider != null)
            {
                _provider.Remove();
                Content = _provider.ToDisplayString();
                TextWithoutMask = _provider.ToString();

                // Clears HasError and recomputes IsComplete after the removal.
                InputInProcess();
                InputIncomplete();
            }

            else
            {
                Content = TextWithoutMask = string.Empty;
            }
        }

        public void SetHighlight(bool value)
        {
            IsHighlighted = value;
        }

        public int? MaxChars { get; set; }

        public string ProcessMask
        {
            get { return (string)GetValue(ProcessMaskProperty); }
            set { SetValue(ProcessMaskProperty, value); }
        }

        public string TextWithoutMask
        {
            get { return (string)GetValue(TextWithoutMaskProperty); }
            set { SetValue(TextWithoutMaskProperty, value); }
        }

        public string FullMask
        {
            get { return (string)GetValue(FullMaskProperty); }
            set { SetValue(FullMaskProperty, value); }
        }

        public string CompleteMask
        {
            get { return (string)GetValue(CompleteMaskProperty); }
            set { SetValue(CompleteMaskProperty, value); }
        }

        public string DisplayPattern
        {
            get { return (string)GetValue(DisplayPatternProperty); }
            set { SetValue(DisplayPatternProperty, value); }
        }

        /// <summary>
        /// When already complete, returns true without raising anything. Otherwise it raises a
        /// synthetic left-button MouseUp on this control, so MouseUp handlers here and on ancestors
        /// run, and returns false.
        /// </summary>
        public bool CheckIsComplete()
        {
            if (this.IsComplete)
            {
                return true;
            }

            var mouseButtonEventArgs = new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, MouseButton.Left)
            {
                RoutedEvent = Mouse.MouseUpEvent,
                Source = this
            };

            this.RaiseEvent(mouseButtonEventArgs);

            return false;
        }

        /// <summary>
        /// Refreshes the display and raw text from the provider without raising progress events;
        /// does nothing without a provider.
        /// </summary>
        private void UpdateContent()
        {
            if (_provider != null)
            {
                Content = _provider.ToDisplayString();
                TextWithoutMask = _provider.ToString();
            }
        }

        public void ClearAll()
        {
            if (_provider != null)
            {
                _provider.Clear();
                Content = _provider.ToDisplayString();
                TextWithoutMask = _provider.ToString();

                InputInProcess();
                InputIncomplete();
            }
            else
            {
                Content = TextWithoutMask = string.Empty;
            }
        }

        /// <summary>
        /// Appends characters to the masked input.
        /// </summary>
        public void Add(string value)
        {
            if (_provider is not null && value is not null)
            {
                // An empty ProcessMask fails this check, so with a provider present every addition
                // is reported as an error and nothing is added. Example: ProcessMask "^[0-9]*$"
                // with raw "12" and value "a" tests "12a", which fails and sets HasError.
                if (!string.IsNullOrEmpty(ProcessMask) && System.Text.RegularExpressions.Regex.IsMatch(_provider.ToString() + value, ProcessMask))
                {
                    _provider.Add(value);
                    Content = _provider.ToDisplayString();
                    TextWithoutMask = _provider.ToString();

                    // Completed fires when the mask has no open required positions, whether or not
                    // CompleteMask matches.
                    if (_provider.MaskFull)
                    {
                        InputComplete();
                    }
                    else
                    {
                        InputIncomplete();
                    }
                }
                else
                {
                    InputError();
                }
            }
            else
            {
                // Without a provider the value replaces the content as is, with no validation or
                // events.
                Content = TextWithoutMask = value;
            }
        }

        private static void OnMaskChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as IbanInput)?.UpdateMask();
        }

        private void UpdateMask()
        {
            // Captured before the rebuild, because UpdateContent below overwrites Content with the
            // new provider's empty display.
            var content = Content?.ToString();

            if (string.IsNullOrEmpty(Mask))
            {
                _provider = null;
            }
            else
            {
                // Literals and prompts are left out of ToString, so TextWithoutMask and the regex
                // checks see only entered characters; ToDisplayString still shows them.
                _provider = new MaskedTextProvider(Mask)
                {
                    PromptChar = maskChar,
                    IncludePrompt = false,
                    IncludeLiterals = false
                };
            }
            UpdateContent();
            // Re-adding goes through Add, so the old text must pass ProcessMask again under the
            // new mask.
            if (!string.IsNullOrEmpty(content))
            {
                Add(content);
            }
        }

        private void InputInProcess()
        {
            InputInProcessEvent?.Invoke(this, default(DependencyPropertyChangedEventArgs));
            // HasError is cleared on each in-process event; InputError is what sets it.
            HasError = false;
        }

        private void InputError()
        {
            InputErrorEvent?.Invoke(this, default(DependencyPropertyChangedEventArgs));
            HasError = true;
        }
        private void InputComplete()
        {
            RaiseCompletedEvent();

            UpdateIsComplete();
        }

        private void UpdateIsComplete()
        {
            // True only with a provider, a non-empty CompleteMask and a match against the raw
            // text.
            IsComplete = _provider != null && !string.IsNullOrEmpty(CompleteMask) && System.Text.RegularExpressions.Regex.IsMatch(_provider.ToString(), CompleteMask);
        }

        private void InputIncomplete()
        {
            InputIncompleteEvent?.Invoke(this, default(DependencyPropertyChangedEventArgs));

            UpdateIsComplete();
        }

        /// <summary>
        /// Backslash escapes are removed first so indexes match the displayed text. Example: the
        /// default pattern with MaxCharsInline 24 has a space at index 24, so the width becomes 25
        /// and the space ends LineOne. With 22, index 22 holds '0' and the width stays 22.
        /// </summary>
        private void UpdateMaxCharsInline(string? text = null)
        {
            text = text ?? DisplayPattern;
            text = text?.Replace("\\", string.Empty);
            var settingMaxCharsInline = MaxCharsInline;
            // The length check keeps Substring(0, width + 1) in range; zero or negative widths
            // pass through unchanged.
            _effectiveMaxCharsInline = string.IsNullOrEmpty(text) || settingMaxCharsInline <= 0 || text.Length <= settingMaxCharsInline || !text.Substring(0, settingMaxCharsInline + 1).EndsWith(" ")
                ? settingMaxCharsInline
                : settingMaxCharsInline + 1;
        }

        private static void OnMaxCharsInlineChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as IbanInput)?.UpdateMaxCharsInline(string.IsNullOrEmpty((d as IbanInput)!.Mask) ? null : (d as IbanInput)!.Mask);
        }

        private static void OnDisplayPatternChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is IbanInput input)
            {
                string maskPattern = string.Empty;
                if (!string.IsNullOrEmpty(input.DisplayPattern))
                {
                    // Replaces the character returned by MaskHelpers.GetPatternChar with '0', a
                    // required digit in MaskedTextProvider masks. It escapes 'A' and 'a', which
                    // would otherwise be alphanumeric placeholders, so they show as literal
                    // letters.
                    var maskChar = MaskHelpers.GetPatternChar(input.DisplayPattern, '•');
                    maskPattern = input.DisplayPattern.Replace(maskChar.ToString(), "0").Replace("A", "\\A").Replace("a", "\\a");
                }
                else
                {
                    // Default mask when no pattern is given: 33 characters of digit groups
                    // separated by spaces.
                    maskPattern = "00 000000 0000 0000 0000 0000 000";
                }

                // The width is computed before Mask is set, because setting Mask re-adds the
                // content and the resulting content change splits it with the width then in force.
                input.UpdateMaxCharsInline(maskPattern);
                input.Mask = maskPattern;
            }
        }
    }
}
