/*
 * Implements a WPF text box whose visible Text is derived from a separate inner string (InnerText)
 * and is not edited directly. Callers feed characters through Add and ClearLast, each checked
 * against a regex before it is kept. Every change to InnerText sets a flag and re-coerces Text.
 * The coerce callback then lays the inner string into DisplayPattern, applies an optional numeric
 * DisplayFormat and replaces the result with bullets for passwords. When Text arrives from outside
 * (a binding or typing), the change callback rebuilds InnerText from it. It then refreshes the
 * coerced IsComplete, IsEmpty and IsNewWord flags, which are also reported through
 * INotifyPropertyChanged.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Dispatcher.Controls.Annotations;
using Dispatcher.Controls.Helpers;
using Dispatcher.Controls.Inputs.Validation;
using Dispatcher.Controls.Primitive;
using Interfaces.UI.Interfaces;
using Garvifen.BusinessObjects.CommunalProperties;
using Garvifen.BusinessObjects.Enums;
using Utilities.ExtensionHelpers;
using Utilities;
using InputIcon = Garvifen.BusinessObjects.CommunalProperties.InputIcon;

namespace Dispatcher.Controls.Inputs
{
    public class ExtTextBox : TextBox, ITextInput, IBaseInput, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Used to mask password text in the coerce callback and to recognise an all-bullet Text in
        /// the text-change callback, so masked output is not mistaken for new input.
        /// </summary>
        private const char PasswordChar = '•';
        #region Dependency properties

        #region MaxLength
        /// <summary>
        /// Template for the visible text: pattern characters equal to MaskChar are slots filled
        /// from InnerText, and every other character is shown literally. Changing it re-coerces
        /// Text.
        /// </summary>
        public static readonly DependencyProperty DisplayPatternProperty =
            DependencyProperty.Register(
                "DisplayPattern",
                typeof(string),
                typeof(ExtTextBox),
                new PropertyMetadata(string.Empty, OnDisplayPatternChanged));

        /// <summary>
        /// Regex that the mask-stripped text must match for IsComplete to be true. Changing it
        /// recomputes IsComplete.
        /// </summary>
        public static readonly DependencyProperty CompleteMaskProperty =
            DependencyProperty.Register(
                "CompleteMask",
                typeof(string),
                typeof(ExtTextBox),
                new UIPropertyMetadata(string.Empty, OnCompleteMaskChanged));

        /// <summary>
        /// Regex checked against InnerText (the prepared value for passwords). Once it matches,
        /// IsFull is true and Add ignores further input.
        /// </summary>
        public static readonly DependencyProperty FullMaskProperty =
            DependencyProperty.Register(
                "FullMask",
                typeof(string),
                typeof(ExtTextBox),
                new UIPropertyMetadata(string.Empty, OnFullMaskChanged));

        public static readonly DependencyProperty PlaceHolderTextProperty =
            DependencyProperty.Register(
                "PlaceHolderText",
                typeof(string),
                typeof(ExtTextBox),
                new PropertyMetadata());

        public static readonly DependencyProperty LabelTextProperty =
            DependencyProperty.Register(
                "LabelText",
                typeof(string),
                typeof(ExtTextBox),
                new PropertyMetadata());

        /// <summary>
        /// Regex checked in CanProceed against the pattern-filled candidate value before Add keeps
        /// it.
        /// </summary>
        public static readonly DependencyProperty ProcessMaskProperty =
            DependencyProperty.Register(
                "ProcessMask",
                typeof(string),
                typeof(ExtTextBox),
                new UIPropertyMetadata(string.Empty));

        public static readonly DependencyProperty IsPasswordProperty =
            DependencyProperty.Register(
                "IsPassword",
                typeof(bool),
                typeof(ExtTextBox),
                new UIPropertyMetadata(false));

        public static readonly DependencyProperty DisplayFormatProperty =
            DependencyProperty.Register(
                "DisplayFormat",
                typeof(string),
                typeof(ExtTextBox),
                new PropertyMetadata(string.Empty, OnDisplayFormatChanged));

        public static readonly DependencyProperty DefaultValueProperty =
            DependencyProperty.Register(
                "DefaultValue",
                typeof(string),
                typeof(ExtTextBox),
                new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty IsCaretVisibleProperty =
            DependencyProperty.Register(
                "IsCaretVisible",
                typeof(bool),
                typeof(ExtTextBox),
                new PropertyMetadata(false, OnCaretVisibleChanged));

        public static readonly DependencyProperty ClearButtonEnabledProperty =
            DependencyProperty.Register(
                "ClearButtonEnabled",
                typeof(bool),
                typeof(ExtTextBox),
                new PropertyMetadata(false));

        public static readonly DependencyProperty ImageEnabledProperty =
            DependencyProperty.Register(
                "ImageEnabled",
                typeof(bool),
                typeof(ExtTextBox),
                new PropertyMetadata(false));

        public static readonly DependencyProperty IsRequiredProperty =
            DependencyProperty.Register(
                "IsRequired",
                typeof(bool),
                typeof(ExtTextBox),
                new PropertyMetadata(false));

        /// <summary>
        /// Declared as int? with a boxed int 0 default, so the change callback only runs on an
        /// explicit assignment.
        /// </summary>
        public static readonly DependencyProperty MaxCharsProperty =
            DependencyProperty.Register(
                "MaxChars",
                typeof(int?),
                typeof(ExtTextBox),
                new PropertyMetadata(0, OnMaxCharsChanged));

        public static readonly DependencyProperty AutoShiftProperty =
            DependencyProperty.Register(
                "AutoShift",
                typeof(bool),
                typeof(ExtTextBox),
                new PropertyMetadata(false, PropertyChangedCallback));

        public static readonly DependencyProperty CapsLockedProperty =
            DependencyProperty.Register(
                "CapsLocked",
                typeof(bool),
                typeof(ExtTextBox),
                new PropertyMetadata(false, PropertyChangedCallback));

        public static readonly DependencyProperty PublicKeyToCryptProperty =
            DependencyProperty.Register(
                "PublicKeyToCrypt",
                typeof(string),
                typeof(ExtTextBox),
                new PropertyMetadata());

        public static readonly DependencyProperty InputTypeProperty =
            DependencyProperty.Register(
                "InputType",
                typeof(KeyboardType),
                typeof(ExtTextBox),
                new PropertyMetadata(KeyboardType.Rus));

        public static readonly DependencyProperty IsValidationEnabledProperty =
            DependencyProperty.Register(
                "IsValidationEnabled",
                typeof(bool),
                typeof(ExtTextBox),
                new PropertyMetadata(false, PropertyChangedCallback));

        public static readonly DependencyProperty IsHighlightedProperty =
            DependencyProperty.Register(
                "IsHighlighted",
                typeof(bool),
                typeof(ExtTextBox),
                new PropertyMetadata(false, PropertyChangedCallback));

        public static readonly DependencyProperty ScrollToRightEndProperty =
            DependencyProperty.Register(
                "ScrollToRightEnd",
                typeof(bool),
                typeof(ExtTextBox),
                new PropertyMetadata(false, PropertyChangedCallback));

        /// <summary>
        /// Toggled false then true by the InnerText setter, so a change notification goes out on
        /// every inner-text update even though the final value stays true.
        /// </summary>
        public bool ScrollToRightEnd
        {
            get
            {
                return (bool) GetValue(ScrollToRightEndProperty);
            }
            set
            {
                SetValue(ScrollToRightEndProperty, value);
            }
        }

        public static readonly DependencyProperty CultureProperty =
            DependencyProperty.Register(
                "Culture",
                typeof(CultureInfo),
                typeof(ExtTextBox),
                new PropertyMetadata());
        #endregion

        public static readonly DependencyProperty CueTextProperty =
            DependencyProperty.Register(
                "CueText",
                typeof(string),
                typeof(ExtTextBox),
                new PropertyMetadata(null, PropertyChangedCallback));

        public static DependencyProperty ShowInputProperty =
            DependencyProperty.Register(
                "ShowInput",
                typeof(bool),
                typeof(ExtTextBox),
                new PropertyMetadata(false, PropertyChangedCallback));

        public static DependencyProperty TextTrimmingProperty =
            DependencyProperty.Register(
                "TextTrimming",
                typeof(TextTrimming),
                typeof(ExtTextBox),
                new PropertyMetadata(TextTrimming.None, PropertyChangedCallback));

        public static readonly DependencyProperty IsActiveProperty =
            DependencyProperty.Register(
                "IsActive",
                typeof(bool),
                typeof(ExtTextBox),
                new PropertyMetadata(false));

        public static readonly DependencyProperty InputIconProperty =
            DependencyProperty.Register(
                "InputIcon",
                typeof(InputIcon),
                typeof(ExtTextBox),
                new PropertyMetadata(InputIcon.Cash));

        #region Events

        /// <summary>
        /// Bubbling event raised on mouse-up when enabled, on a ShowInput trigger, and through
        /// CheckIsComplete.
        /// </summary>
        public static readonly RoutedEvent InputStartedEvent =
            EventManager.RegisterRoutedEvent("InputStarted",
                RoutingStrategy.Bubble,
                typeof (RoutedEventHandler),
                typeof (ExtTextBox));

        public event RoutedEventHandler InputStarted
        {
            add { AddHandler(InputStartedEvent, value); }
            remove { RemoveHandler(InputStartedEvent, value); }
        }
        #endregion

        #endregion

        #region Static members

        /// <summary>
        /// Runs once per type, before any instance exists, so the Text metadata override applies to
        /// every ExtTextBox.
        /// </summary>
        static ExtTextBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof (ExtTextBox),
                new FrameworkPropertyMetadata(typeof (ExtTextBox)));

            // Reads the base TextBox default so the override keeps the same default text.
            PropertyMetadata metadata = TextProperty.GetMetadata(typeof (TextBox));
            // Replaces Text's metadata with the callbacks that drive the inner-text model. It
            // keeps two-way binding by default and uses UpdateSourceTrigger.PropertyChanged, so
            // bound sources receive each change immediately instead of on lost focus.
            TextProperty.OverrideMetadata(
                typeof(ExtTextBox),
                new FrameworkPropertyMetadata(
                    metadata.DefaultValue,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal,
                    TextPropertyChangedCallback,
                    TextCoerceValueCallback,
                    true,
                    UpdateSourceTrigger.PropertyChanged));

            //Make the cached system window color transparent
            var cacheFi = typeof(SystemColors).GetField("_colorCache", BindingFlags.Static | BindingFlags.NonPublic);
            // The field is reached by reflection on a non-public member, so the slot is written
            // only when the lookup succeeds; otherwise the system colour cache is left untouched.
            if (cacheFi != null)
            {
                Color[] cache = (Color[])cacheFi.GetValue(typeof(SystemColors));
                cache[14] = Colors.Transparent;
            }
        }

        #endregion

        /// <summary>
        /// Set just before CoerceValue(TextProperty) to tell the coerce callback to build Text from
        /// InnerText instead of the incoming base value. The callback resets it to false.
        /// </summary>
        private bool _innerCoerced;
        /// <summary>
        /// Caret position to restore after each text change. It is read through SavedCaretIndex,
        /// which clamps it.
        /// </summary>
        private int _savedCaretIndex;
        /// <summary>
        /// Cached result of DisplayPattern.GetPatternChar. It is reset to null when DisplayPattern
        /// changes, so MaskChar recomputes it lazily.
        /// </summary>
        protected char? _maskChar;

        /// <summary>
        /// Unmasked content the control is built from. It is only changed through the InnerText
        /// setter, so every change re-coerces Text.
        /// </summary>
        private string _innerText = string.Empty;

        public ExtTextBox()
        {
            // The handler is attached on this element, so a ClearAllButton inside the control (its
            // Cleared event bubbling up) empties the inner text.
            AddHandler(ClearAllButton.ClearedEvent, new RoutedEventHandler(ClearTarget));
            // OnLoaded detaches itself, so the initial IsEmpty/IsNewWord refresh runs only on the
            // first load.
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, EventArgs e)
        {
            Loaded -= OnLoaded;
            // IsEmpty must be refreshed before IsNewWord, because GetIsNewWord reads the IsEmpty
            // property.
            UpdateIsEmpty();
            UpdateIsNewWord();
        }

        private void ClearTarget(object sender, RoutedEventArgs routedEventArgs)
        {
            InnerText = string.Empty;
        }

        /// <summary>
        /// Any mouse-up on an enabled box announces that input has started. Handled is then reset
        /// to false so outer elements still receive the event after TextBox's own handling.
        /// </summary>
        protected override void OnMouseUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            if (IsEnabled)
            {
                RaiseInputStartedEvent();
            }
            e.Handled = false;
        }

        protected override void OnMouseDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            e.Handled = false;
        }

        #region Set of properties

        public InputIcon InputIcon
        {
            get { return (InputIcon)GetValue(InputIconProperty); }
            set { SetValue(InputIconProperty, value); }
        }

        public TextTrimming TextTrimming
        {
            get { return (TextTrimming)GetValue(TextTrimmingProperty); }
            set { SetValue(TextTrimmingProperty, value); }
        }

        public bool ShowInput
        {
            get { return (bool)GetValue(ShowInputProperty); }
            set { SetValue(ShowInputProperty, value); }
        }

        public string CueText
        {
            get { return (string)GetValue(CueTextProperty); }
            set { SetValue(CueTextProperty, value); }
        }

        public bool IsValidationEnabled
        {
            get { return (bool)GetValue(IsValidationEnabledProperty); }
            set { SetValue(IsValidationEnabledProperty, value); }
        }

        public KeyboardType InputType
        {
            get { return (KeyboardType)GetValue(InputTypeProperty); }
            set { SetValue(InputTypeProperty, value); }
        }

        public string PublicKeyToCrypt
        {
            get { return (string)GetValue(PublicKeyToCryptProperty); }
            set { SetValue(PublicKeyToCryptProperty, value); }
        }

        public CultureInfo Culture
        {
            get { return (CultureInfo)GetValue(CultureProperty); }
            set { SetValue(CultureProperty, value); }
        }

        public bool IsHighlighted
        {
            get { return (bool)GetValue(IsHighlightedProperty); }
            set { SetValue(IsHighlightedProperty, value); }
        }

        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }
        #endregion

        /// <summary>
        /// Raises InputStartedEvent
        /// </summary>
        public RoutedEventArgs RaiseInputStartedEvent()
        {
            return RaiseInputStartedEvent(this);
        }

        /// <summary>
        /// Static so other code can raise InputStarted on any element. A null target raises nothing
        /// and returns null.
        /// </summary>
        internal static RoutedEventArgs RaiseInputStartedEvent(DependencyObject target)
        {
            if (target == null)
            {
                return null;
            }
            var e = new RoutedEventArgs { RoutedEvent = InputStartedEvent };
            RoutedEventHelper.RaiseEvent(target, e);
            return e;
        }

        /// <summary>
        /// Re-coerces Text and clears the cached mask character. It then stores the pattern with
        /// its pattern character replaced by '•'. If that replacement changes the string, the
        /// assignment re-enters this callback and coerces Text against the normalised pattern. On
        /// an unchanged value the property system raises no further change.
        /// </summary>
        private static void OnDisplayPatternChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var maskedTextBox = d as ExtTextBox;
            if (maskedTextBox != null)
            {
                // Must be set before CoerceValue so the coerce callback rebuilds Text from
                // InnerText rather than reusing the old displayed string.
                maskedTextBox._innerCoerced = true;
                maskedTextBox.CoerceValue(TextProperty);
                maskedTextBox._maskChar = null;
                string str = e.NewValue as string;
                maskedTextBox.DisplayPattern = str?.Replace(str.GetPatternChar('•'), '•');
            }
        }

        private static void OnCompleteMaskChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ExtTextBox)?.UpdateIsComplete();
        }

        /// <summary>
        /// Besides recomputing IsComplete, it announces IsFull, which is computed and has no change
        /// notification of its own.
        /// </summary>
        private static void OnFullMaskChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var textBox = d as ExtTextBox;
            if (textBox != null)
            {
                textBox.UpdateIsComplete();
                textBox.NotifyPropertyChanged("IsFull");
            }
        }

        /// <summary>
        /// A new number format only affects the coerced output, so the text is rebuilt from
        /// InnerText.
        /// </summary>
        private static void OnDisplayFormatChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var maskedTextBox = d as ExtTextBox;
            if (maskedTextBox != null)
            {
                maskedTextBox._innerCoerced = true;
                maskedTextBox.CoerceValue(TextProperty);
            }
        }

        /// <summary>
        /// With the caret hidden the box becomes read-only, so keyboard typing is blocked and
        /// content changes only through Add, ClearLast or a Text assignment.
        /// </summary>
        private static void OnCaretVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var maskedTextBox = d as ExtTextBox;
            if (maskedTextBox != null)
            {
                maskedTextBox.IsReadOnly = !maskedTextBox.IsCaretVisible;
            }
        }

        /// <summary>
        /// Mirrors MaxChars into TextBox.MaxLength. A null MaxChars leaves MaxLength as it was.
        /// </summary>
        private static void OnMaxCharsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var maskedTextBox = d as ExtTextBox;
            if (maskedTextBox != null)
            {
                if (maskedTextBox.MaxChars != null)
                {
                    maskedTextBox.MaxLength = (int)maskedTextBox.MaxChars;
                }
            }
        }

        /// <summary>
        /// Shared change callback that republishes the property's name through
        /// INotifyPropertyChanged.
        /// </summary>
        private static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var extTextBox = d as ExtTextBox;
            extTextBox?.NotifyPropertyChanged(e.Property.Name);

            // ShowInput works as a one-shot trigger: setting it to true raises InputStarted and
            // immediately resets it to false. The reset re-enters this callback with false and
            // only sends a notification.
            if (e.Property.Name == "ShowInput")
            {
                if ((e.NewValue as bool?) == true)
                {
                    extTextBox?.RaiseInputStartedEvent();
                    extTextBox.ShowInput = false;
                }
            }
        }

        /// <summary>
        /// Clamps the stored caret for restoring after a change. If the live caret is past the end
        /// of Text it yields Text.Length - 1, and a negative stored value yields 0.
        /// </summary>
        private int SavedCaretIndex
        {
            get
            {
                int maxIndex = Text.Length;
                if(CaretIndex > maxIndex)
                {
                    return maxIndex - 1;
                }
                return _savedCaretIndex >= 0 ? _savedCaretIndex : 0;
            }
            set { _savedCaretIndex = value; }
        }

        /// <summary>
        /// The setter is the single entry point for content changes. It toggles ScrollToRightEnd to
        /// force a notification, then flags and runs the coercion that rebuilds Text through
        /// PreparedValue.
        /// </summary>
        private string InnerText
        {
            get { return _innerText; }
            set
            {
                ScrollToRightEnd = false;
                _innerText = value;
                // Must precede CoerceValue; otherwise the coerce callback would keep the current
                // Text instead of reading PreparedValue.
                _innerCoerced = true;
                ScrollToRightEnd = true;
                CoerceValue(TextProperty);
            }
        }

        /// <summary>
        /// Rebuilds InnerText from a Text value that came from outside, by walking DisplayPattern.
        /// A mask slot takes the next text character unless that character is itself the mask
        /// character. A literal pattern character is copied, and a matching text character is
        /// skipped. The finally block assigns the result even when a return or exception leaves the
        /// try block early.
        /// </summary>
        private void SetValueFromTextProperty()
        {
            string result = string.Empty;
            try
            {
                string textWithoutMask = Text;
                string pattern = DisplayPattern;

                // Without a pattern, or with empty text, the text is taken over as it is.
                if (string.IsNullOrEmpty(pattern) || string.IsNullOrEmpty(textWithoutMask))
                {
                    result = textWithoutMask;
                    return;
                }

                var resultBuilder = new StringBuilder(pattern.Length);
                int textWithoutMaskIndex = 0;
                
                // Example with MaskChar '•' and pattern "(•••)": text "12" gives "(12•)". Because
                // '(' does not match '1', no text character is consumed, and the unfilled slot
                // keeps its mask character.
                foreach (char maskChar in pattern)
                {
                    // Text equal to the mask character in a slot is treated as an unfilled slot,
                    // not as input.
                    if (textWithoutMask.Length > textWithoutMaskIndex &&
                        (maskChar == MaskChar && maskChar != textWithoutMask[textWithoutMaskIndex]))
                    {
                        resultBuilder.Append(textWithoutMask[textWithoutMaskIndex]);
                        textWithoutMaskIndex++;
                    }
                    else
                    {
                        resultBuilder.Append(maskChar);
                        // A text character equal to the literal just copied is consumed, so
                        // already formatted text such as "(12)" maps back without shifting digits.
                        if (textWithoutMask.Length > textWithoutMaskIndex &&
                            maskChar == textWithoutMask[textWithoutMaskIndex])
                        {
                            textWithoutMaskIndex++;
                        }
                    }
                }
                result = resultBuilder.ToString();
            }
            finally
            {
                // Setting InnerText re-coerces Text, so the box immediately shows the
                // pattern-filled form of what was assigned.
                InnerText = result;
            }
        }

        /// <summary>
        /// Removes mask characters from input before Add appends it. Null or empty gives an empty
        /// string.
        /// </summary>
        private string RemoveMask(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }
            // A single character is returned unchanged, even when it equals MaskChar.
            if (value.Length == 1)
            {
                //common situation - very fast processing
                return value;
            }
            return value.RemoveChar(MaskChar);
        }

        /// <summary>
        /// Coerce callback for Text and the only place the displayed string is produced. An
        /// external value is used as is, while an inner change (flag set) uses PreparedValue.
        /// Either may then be reformatted as a number. Only on the inner path is it replaced by
        /// bullets for passwords.
        /// </summary>
        private static object TextCoerceValueCallback(DependencyObject obj, object baseValue)
        {
            var textBox = obj as ExtTextBox;
            if (textBox != null)
            {
                string value;
                bool prevIsPassword = false;
                // prevIsPassword is true only for an external value while IsPassword is set, so
                // that value is returned unmasked. Bullets are produced only from the inner path.
                if (!textBox._innerCoerced && baseValue != null)
                {
                    value = baseValue.ToString();
                    prevIsPassword = textBox.IsPassword;
                }
                else
                {
                    value = textBox.PreparedValue;
                }

                // The flag is consumed here, so a later external change is again taken at face
                // value.
                textBox._innerCoerced = false;
                decimal result;
                // The value is parsed with the invariant culture, so '.' is the decimal separator.
                // Text that is not a number (e.g. a pattern with literals) skips formatting.
                if (!string.IsNullOrEmpty(textBox.DisplayFormat) &&
                     decimal.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
                {
                    // A new en-US instance is writable, so the group separator can be replaced.
                    // Example: value "12345.5" with DisplayFormat "N2" becomes "12 345.50".
                    var numberFormatInfo = new CultureInfo("en-US").NumberFormat;
                    numberFormatInfo.NumberGroupSeparator = " ";
                    value = result.ToString(textBox.DisplayFormat, numberFormatInfo);
                } 
                // Example: InnerText "1234" is shown as "••••". The change callback then
                // recognises the all-bullet string and does not rebuild InnerText from it.
                if (textBox.IsPassword && !prevIsPassword)
                {
                    return new string(PasswordChar, value.Length);
                }
                return value;
            }
            return baseValue;
        }

        #region Methods

        /// <summary>
        /// Add value according to ProcessMask Specification.
        /// Please see CanProceed method
        /// </summary>
        /// <param name="value"></param>
        public void Add(string value)
        {
            // Once FullMask matches, further input is dropped without setting HasError.
            if(IsFull)
            {
                return;
            }
            //mask removing is just self-check. it is not actually needed.
            string strippedValue = RemoveMask(value);
            // The candidate value is built first and committed only if CanProceed accepts it, so a
            // rejected character never reaches InnerText.
            string processingValue;
            if(IsCaretVisible)
            {
                // These results are discarded. The refreshed IsEmpty/IsNewWord properties are
                // produced later by the text-change callback.
                GetIsEmpty();
                GetIsNewWord();
                
                // Pulls a caret that lies past the end of Text back inside it before it is used to
                // compute the saved caret.
                if(CaretIndex > Text.Length)
                {
                    CaretIndex = Text.Length == 0 ? 0 : Text.Length - 1;
                }
                // The insert position is the end of InnerText, so input is always appended. The
                // caret only decides where the caret is restored afterwards.
                int caretIndex = InnerText.Length;
                processingValue = InnerText.Insert(caretIndex, strippedValue);
                // Example: caret at 3, adding "5" saves 4. The change callback then moves the
                // caret there after Text is rebuilt.
                SavedCaretIndex = CaretIndex + strippedValue.Length;
            }
            else
            {
                processingValue = InnerText + strippedValue;
            }
            // On rejection, InnerText stays unchanged and HasError is raised. The next accepted
            // input clears it.
            if (CanProceed(processingValue))
            {
                InnerText = processingValue;
                HasError = false;
            }
            else
            {
                HasError = true;
            }
        }

        /// <summary>
        /// Removes the last character of InnerText; nothing happens when it is empty.
        /// </summary>
        public void ClearLast()
        {
            if (string.IsNullOrEmpty(InnerText))
            {
                return;
            }
            if (IsCaretVisible)
            {
                // In caret mode a caret at the start blocks deletion. Otherwise the last character
                // is removed and the caret is restored one position to the left.
                if(CaretIndex == 0)
                {
                    return;
                }
                
                SavedCaretIndex = CaretIndex - 1;
                InnerText = InnerText.Remove(InnerText.Length - 1, 1);
            }
            else
            {
                int lastCharIndex = InnerText.Length - 1;
                if (lastCharIndex >= 0)
                {
                    InnerText = InnerText.Remove(lastCharIndex, 1);
                }
            }
        }

        /// <summary>
        /// Checks if value can be appended, according to process mask.
        /// </summary>
        public bool CanProceed(string value)
        {
            // The regex is matched against the pattern-filled form, so ProcessMask must be written
            // for the displayed shape, literals included, not for raw digits.
            string stringValue = PrepareValueUnstripped(value);
            // If IsRequired is set, an empty ProcessMask rejects every value. Otherwise an empty
            // ProcessMask accepts every value.
            return IsRequired
                ? (!string.IsNullOrEmpty(ProcessMask) && Regex.IsMatch(stringValue, ProcessMask))
                : (string.IsNullOrEmpty(ProcessMask) || Regex.IsMatch(stringValue, ProcessMask));

        }

        /// <summary>
        /// Get string value with mask applied
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public string PrepareValueUnstripped(string value)
        {
            // Fills DisplayPattern from the start until the value runs out, without padding the
            // remaining slots.
            if (string.IsNullOrEmpty(DisplayPattern))
            {
                return value;
            }
            string pattern = DisplayPattern;
            var stringBuilder = new StringBuilder(pattern.Length);
            int index = 0;
            foreach (char maskChar in pattern)
            {
                // Example with pattern "(•••)" and value "12": the result is "(12". Literal
                // characters are copied without consuming value characters, and the walk stops at
                // the first position once the value is exhausted.
                if (value.Length > index)
                {
                    stringBuilder.Append(maskChar == MaskChar ? value[index++] : maskChar);    
                }
                else
                {
                    return stringBuilder.ToString();
                }
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Text with Mask
        /// </summary>
        protected string PreparedValue
        {
            // Getter with side effects: it refreshes IsEmpty when the inner text is empty and
            // updates PatternStartPosition/PatternLength for the template.
            get
            {
                string value = InnerText;

                // An empty inner text shows DefaultValue instead (empty when DefaultValue is null
                // or empty).
                if (string.IsNullOrEmpty(value))
                {
                    value = string.IsNullOrEmpty(DefaultValue)
                                ? string.Empty
                                : DefaultValue;
                    UpdateIsEmpty();
                }

                // Without a pattern there is no unfilled tail, so both positions are zero.
                // PlaceHolderText is used only when the value is still empty.
                if (string.IsNullOrEmpty(DisplayPattern))
                {
                    PatternStartPosition = 0;
                    PatternLength = 0;
                    return !string.IsNullOrEmpty(PlaceHolderText) && string.IsNullOrEmpty(value)
                        ? PlaceHolderText
                        : value;
                }

                string pattern = DisplayPattern;

                // Nothing entered yet: the whole pattern is shown. The tail starts at the first
                // mask slot, or 0 if there is none.
                if (string.IsNullOrEmpty(value))
                {
                    PatternStartPosition = Math.Max(pattern.IndexOf(MaskChar), 0);
                    PatternLength = pattern.Length - PatternStartPosition;
                    return pattern;
                }

                var stringBuilder = new StringBuilder(pattern.Length);
                int index = 0;
                int lastMeetMask = 0;
                // Unlike PrepareValueUnstripped, this walk continues to the end of the pattern, so
                // unfilled slots keep the mask character and the displayed length always equals
                // the pattern length.
                for (int i = 0; i < pattern.Length; i++)
                {
                    char maskChar = pattern[i];
                    if (maskChar == MaskChar && value.Length > index)
                    {
                        stringBuilder.Append(value[index++]);
                        lastMeetMask = i;
                    }
                    else
                    {
                        stringBuilder.Append(maskChar);
                        // Lets InnerText that already contains literals (as produced by
                        // SetValueFromTextProperty) be laid in again without shifting.
                        if (value.Length > index && value[index] == maskChar)
                        {
                            index++;
                        }
                    }
                }
                // Example: pattern "(•••)" with value "12": the last filled slot is index 2, so
                // PatternStartPosition is 3 and PatternLength is 3, covering the unfilled tail
                // "•)".
                PatternStartPosition = lastMeetMask + 1;
                PatternLength = pattern.Length - lastMeetMask;
                return stringBuilder.ToString();
            }
        }

        /// <summary>
        /// For passwords the prepared value is matched instead of InnerText. An empty FullMask
        /// means the box never counts as full.
        /// </summary>
        public bool IsFull
        {
            get
            {
                string value = IsPassword ? UnmaskedText : InnerText;
                return !string.IsNullOrEmpty(FullMask) && Regex.IsMatch(value, FullMask);
            }
        }

        /// <summary>
        /// Empties the content through InnerText, so Text and the flags refresh, then gives the box
        /// keyboard focus.
        /// </summary>
        public void ClearAll()
        {
            InnerText = string.Empty;
            Focus();
        }

        public void SetHighlight(bool value)
        {
            IsHighlighted = value;
        }

        /// <summary>
        /// Define max length of input text.
        /// </summary>
        public int? MaxChars
        {
            get { return (int?)GetValue(MaxCharsProperty); }
            set { SetValue(MaxCharsProperty, value); }
        }


        /// <summary>
        /// Places the caret after the last displayed character, which includes any literals from
        /// the pattern.
        /// </summary>
        public void SetCaretToEnd()
        {
            CaretIndex = Text.Length == 0 ? 0 : Text.Length;
        }



        /// <summary>
        /// Lazily derives the slot character from DisplayPattern and caches it in _maskChar until
        /// the pattern changes.
        /// </summary>
        public char MaskChar
        {
            get
            {
                if (_maskChar == null)
                {
                    _maskChar = DisplayPattern.GetPatternChar('•');
                }
                return (char)_maskChar;
            }
        }

        #endregion 

        #region Additional properties

        /// <summary>
        /// Its value is always recomputed by the coerce callback from _innerText, so assigning it
        /// (as UpdateIsEmpty does) only triggers that recomputation.
        /// </summary>
        public static readonly DependencyProperty IsEmptyProperty =
            DependencyProperty.Register(
                "IsEmpty",
                typeof(bool),
                typeof(ExtTextBox),
                new FrameworkPropertyMetadata(false, IsEmptyPropertyChangedCallback, IsEmptyCoerceCallback));

        /// <summary>
        /// HasText has no change notification of its own, so it is announced together with IsEmpty.
        /// </summary>
        private static void IsEmptyPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var maskedTextBox = (ExtTextBox)dependencyObject;
            maskedTextBox.NotifyPropertyChanged("IsEmpty");
            maskedTextBox.NotifyPropertyChanged("HasText");
        }

        private static object IsEmptyCoerceCallback(DependencyObject dependencyObject, object baseValue)
        {
            var maskedTextBox = (ExtTextBox)dependencyObject;
            return maskedTextBox.GetIsEmpty();
        }

        public bool IsEmpty
        {
            get { return (bool)GetValue(IsEmptyProperty); }
            set { SetValue(IsEmptyProperty, value); }
        }

        public bool HasText
        {
            get { return !IsEmpty; }
        }

        /// <summary>
        /// Coerced in the same way as IsEmpty: its value is recomputed from the inner text and
        /// AutoShift whenever it is set.
        /// </summary>
        public static readonly DependencyProperty IsNewWordProperty =
            DependencyProperty.Register(
                "IsNewWord",
                typeof(bool),
                typeof(ExtTextBox),
                new PropertyMetadata(false, IsNewWordPropertyChangedCallback, IsNewWordCoerceCallback));

        private static void IsNewWordPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var maskedTextBox = (ExtTextBox)dependencyObject;
            maskedTextBox.NotifyPropertyChanged("IsNewWord");
            maskedTextBox.NotifyPropertyChanged("HasText");
        }

        /// <summary>
        /// Reads the IsEmpty property, so IsEmpty must already be current when this coercion runs.
        /// </summary>
        private static object IsNewWordCoerceCallback(DependencyObject dependencyObject, object baseValue)
        {
            var maskedTextBox = (ExtTextBox)dependencyObject;
            return maskedTextBox.GetIsNewWord();
        }

        public bool IsNewWord
        {
            get { return (bool)GetValue(IsNewWordProperty); }
            set { SetValue(IsNewWordProperty, value); }
        }

        /// <summary>
        /// A control that is not visible always counts as complete, whatever its content.
        /// </summary>
        public bool IsMeanComplete =>
            Visibility != Visibility.Visible || IsComplete;

        public bool IsCaretVisible
        {
            get { return (bool)GetValue(IsCaretVisibleProperty); }
            set { SetValue(IsCaretVisibleProperty, value); }
        }

        public string DefaultValue
        {
            get { return (string)GetValue(DefaultValueProperty); }
            set { SetValue(DefaultValueProperty, value); }
        }

        public string ProcessMask
        {
            get { return (string)GetValue(ProcessMaskProperty); }
            set { SetValue(ProcessMaskProperty, value); }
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

        public string DisplayFormat
        {
            get { return (string)GetValue(DisplayFormatProperty); }
            set { SetValue(DisplayFormatProperty, value); }
        }

        public bool IsPassword
        {
            get { return (bool)GetValue(IsPasswordProperty); }
            set { SetValue(IsPasswordProperty, value); }
        }

        public bool ClearButtonEnabled
        {
            get { return (bool)GetValue(ClearButtonEnabledProperty); }
            set { SetValue(ClearButtonEnabledProperty, value); }
        }

        public bool ImageEnabled
        {
            get { return (bool)GetValue(ImageEnabledProperty); }
            set { SetValue(ImageEnabledProperty, value); }
        }

        public bool IsRequired
        {
            get { return (bool)GetValue(IsRequiredProperty); }
            set { SetValue(IsRequiredProperty, value); }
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


        public string UnmaskedText
        {
            get
            {
                return PreparedValue;
            }
        }

        public static readonly DependencyProperty HasErrorProperty =
            DependencyProperty.Register(
                "HasError",
                typeof(bool),
                typeof(ExtTextBox),
                new PropertyMetadata(false, PropertyChangedCallback));

        public bool HasError
        {
            get { return (bool)GetValue(HasErrorProperty); }
            set { SetValue(HasErrorProperty, value); }
        }
        #endregion

        #region Validation

        public static readonly DependencyProperty IsCompleteProperty =
            DependencyProperty.Register(
                "IsComplete",
                typeof(bool),
                typeof(ExtTextBox),
                new PropertyMetadata(false, IsCompletePropertyChangedCallback, IsCompleteCoerceValueCallback));

        public static readonly DependencyProperty ValidationTypeProperty =
            DependencyProperty.Register(
                "ValidationType",
                typeof(ValidationType),
                typeof(ExtTextBox),
                new PropertyMetadata(ValidationType.Internal, PropertyChangedCallback));

        public ValidationType ValidationType
        {
            get { return (ValidationType)GetValue(ValidationTypeProperty); }
            set { SetValue(ValidationTypeProperty, value); }
        }

        public bool IsComplete
        {
            get { return (bool)GetValue(IsCompleteProperty); }
            set { SetValue(IsCompleteProperty, value); }
        }

        /// <summary>
        /// Returns true when complete. Otherwise it raises a synthetic left-button MouseUp from
        /// this control, which passes through OnMouseUp and raises InputStarted when the box is
        /// enabled.
        /// </summary>
        public bool CheckIsComplete()
        {
            if (IsComplete)
            {
                return true;
            }

            RaiseEvent(new System.Windows.Input.MouseButtonEventArgs(System.Windows.Input.Mouse.PrimaryDevice, 0, System.Windows.Input.MouseButton.Left)
            { RoutedEvent = System.Windows.Input.Mouse.MouseUpEvent, Source = this });

            return false;
        }

        /// <summary>
        ///Name: testName, Value: testValue, InnerText: 11, ProcessMask: -?\d+$, CompleteMask: -?\d{10}$, FullMask: -?\d{8}$, DisplayFormat: , DisplayPattern: 1,
        /// IsComplete: True, MaxChars: 100
        /// </summary>
        public string DetailedDescription =>
            string.Format("Name: {0}, Value: {1}, InnerText: {2}, ProcessMask: {3}, CompleteMask: {4}, FullMask: {5}, DisplayFormat: {6}, DisplayPattern: {7}, IsComplete: {8}, MaxChars: {9}", Name, Text, InnerText, ProcessMask, CompleteMask, FullMask, DisplayFormat, DisplayPattern, IsComplete, MaxChars);


        /// <summary>
        /// Assigns only when the computed value differs, so no change notification goes out for an
        /// unchanged state.
        /// </summary>
        private void UpdateIsComplete()
        {
            bool value = GetIsCompleted();
            if (value == IsComplete)
            {
                return;
            }
            IsComplete = value;
        }

        private void UpdateIsEmpty()
        {
            IsEmpty = GetIsEmpty();
        }

        /// <summary>
        /// Depends only on the inner text, not on the displayed Text, which may hold a default
        /// value, placeholder or pattern.
        /// </summary>
        private bool GetIsEmpty()
        {
            return string.IsNullOrEmpty(_innerText);
        }

        private void UpdateIsNewWord()
        {
            IsNewWord = GetIsNewWord();
        }

        /// <summary>
        /// Example: with AutoShift on, "abc " or an empty box yields true and "abc" yields false.
        /// With AutoShift off it is always false.
        /// </summary>
        private bool GetIsNewWord()
        {
            return (IsEmpty || _innerText.EndsWith(" ")) && AutoShift;
        }

        private bool GetIsCompleted()
        {
            // For passwords Text holds bullets, so the prepared real value is checked instead.
            string value = IsPassword ? UnmaskedText : Text;
            // A Text still equal to the bare pattern means nothing was entered and is never
            // complete.
            if (!string.IsNullOrEmpty(Text) && DisplayPattern == Text)
            {
                return false;
            }
            // Unfilled slots are stripped before matching, so CompleteMask sees only entered
            // characters and literals.
            value = value.RemoveChar(MaskChar);
            // A value equal to PlaceHolderText is never complete. If IsRequired is set, an empty
            // CompleteMask means never complete; otherwise it means always complete.
            return IsRequired
                ? (!string.IsNullOrEmpty(CompleteMask) && Regex.IsMatch(value, CompleteMask)
                     && (string.IsNullOrEmpty(PlaceHolderText) || PlaceHolderText != value)
                   )
                : (string.IsNullOrEmpty(CompleteMask) ||
                   (Regex.IsMatch(value, CompleteMask) && (string.IsNullOrEmpty(PlaceHolderText) || PlaceHolderText != value)));
        }

        private static void IsCompletePropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var maskedTextBox = (ExtTextBox)dependencyObject;
            maskedTextBox.NotifyPropertyChanged("IsComplete");
            maskedTextBox.NotifyPropertyChanged("IsMeanComplete");
        }

        /// <summary>
        /// With Internal validation the computed result always overrides any assigned value. For
        /// other validation types, externally assigned values are kept.
        /// </summary>
        private static object IsCompleteCoerceValueCallback(DependencyObject dependencyObject, object baseValue)
        {
            var maskedTextBox = (ExtTextBox)dependencyObject;
            if (maskedTextBox.ValidationType == ValidationType.Internal)
            {
                return maskedTextBox.GetIsCompleted();
            }
            return baseValue;
        }
        #endregion

        #region Text changes

        /// <summary>
        /// Runs after coercion. It separates external changes from the control's own output by
        /// comparing the new Text with PreparedValue. It then refreshes the flags and restores the
        /// caret saved by Add or ClearLast.
        /// </summary>
        private static void TextPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var textBox = d as ExtTextBox;
            if (textBox != null)
            {
                if (e.NewValue != null)
                {
                    var textValue = e.NewValue.ToString();
                    // A Text that differs from the prepared value came from outside (binding,
                    // typing, assignment) and must be written back into InnerText.
                    if (textValue != textBox.PreparedValue)
                    {
                        // For passwords an all-bullet string of the same length is the control's
                        // own masked output and must not overwrite the real inner text.
                        if (textBox.IsPassword)
                        {
                            var pwdValue = new string(PasswordChar, textValue.Length);
                            if (textValue != pwdValue)
                            {
                                textBox.SetValueFromTextProperty();
                            }
                        }
                        else
                        {
                            textBox.SetValueFromTextProperty();
                        }
                    }
                    else if (BindingOperations.GetBinding(textBox, TextProperty) != null)
                    {
                        // Reached when Text already equals the prepared value and a binding is
                        // present. The current text is assigned again through the binding.
                        textBox.SetValue(TextProperty, textBox.Text);
                    }
                }
                textBox.NotifyPropertyChanged("Text");
                textBox.UpdateIsComplete();
                textBox.UpdateIsEmpty();
                textBox.UpdateIsNewWord();
                // Restoring the caret last keeps it in place after Text was replaced by the
                // rebuilt string.
                textBox.CaretIndex = textBox.SavedCaretIndex;
            }
        }

        #region Patterns

        /// <summary>
        /// Written by PreparedValue: the number of pattern characters from the unfilled tail to the
        /// end of the pattern.
        /// </summary>
        public static readonly DependencyProperty PatternLengthProperty =
            DependencyProperty.Register(
                "PatternLength",
                typeof(int),
                typeof(ExtTextBox),
                new PropertyMetadata(0, PropertyChangedCallback));

        public int PatternLength
        {
            get { return (int)GetValue(PatternLengthProperty); }
            set { SetValue(PatternLengthProperty, value); }
        }

        /// <summary>
        /// Written by PreparedValue: index in the displayed text where the unfilled part of the
        /// pattern begins.
        /// </summary>
        public static readonly DependencyProperty PatternStartPositionProperty =
            DependencyProperty.Register(
                "PatternStartPosition",
                typeof(int),
                typeof(ExtTextBox),
                new PropertyMetadata(0, PropertyChangedCallback));

        public int PatternStartPosition
        {
            get { return (int)GetValue(PatternStartPositionProperty); }
            set { SetValue(PatternStartPositionProperty, value); }
        }

        #endregion


        public static readonly DependencyProperty BorderCornerRadiusProperty =
            DependencyProperty.Register(
                "BorderCornerRadius",
                typeof(CornerRadius),
                typeof(ExtTextBox),
                new PropertyMetadata(new CornerRadius(), PropertyChangedCallback));

        public CornerRadius BorderCornerRadius
        {
            get { return (CornerRadius)GetValue(BorderCornerRadiusProperty); }
            set { SetValue(BorderCornerRadiusProperty, value); }
        }

        public static readonly DependencyProperty OuterBorderCornerRadiusProperty =
            DependencyProperty.Register(
                "OuterBorderCornerRadius",
                typeof(CornerRadius),
                typeof(ExtTextBox),
                new PropertyMetadata(new CornerRadius(), PropertyChangedCallback));

        public CornerRadius OuterBorderCornerRadius
        {
            get { return (CornerRadius)GetValue(OuterBorderCornerRadiusProperty); }
            set { SetValue(OuterBorderCornerRadiusProperty, value); }
        }
        #endregion

        /// <summary>
        /// Raised for the property names passed to NotifyPropertyChanged, including computed ones
        /// such as IsFull, HasText and IsMeanComplete.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        private void NotifyPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));
        }

        public string PlaceHolderText
        {
            get { return (string)GetValue(PlaceHolderTextProperty); }
            set { SetValue(PlaceHolderTextProperty, value); }
        }

        public string LabelText
        {
            get { return (string)GetValue(LabelTextProperty); }
            set { SetValue(LabelTextProperty, value); }
        }

        #region IBaseInput

        /// <summary>
        /// Explicit interface members forward to the TextBox properties, so assigning
        /// IBaseInput.Text goes through the same coercion and rebuild path as an external Text
        /// change.
        /// </summary>
        string IBaseInput.Text
        {
            get => Text;
            set => Text = value;
        }

        object IBaseInput.Tag
        {
            get => Tag;
            set => Tag = value;
        }

        #endregion
    }
}
