/*
 * Masked text label fed one character or one string at a time: raw input is kept in Value, checked
 * against regular expressions and drawn into Content through a display pattern. ProcessMask
 * decides whether a longer raw value may be accepted, and FullMask decides when the raw value
 * counts as full. CompleteMask is tested against the displayed text and sets IsComplete. Add,
 * ClearLast and ClearAll change Value and then rebuild Content from DisplayValue. A Content change
 * writes an encoded copy into TextProperty through TextDataEncoder using PublicKeyToCrypt. Setting
 * Text, or a Text change that arrives while PublicKeyToCrypt is empty, replays the text through
 * ClearAll and Add.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Dispatcher.Controls.Base;
using Dispatcher.Controls.Commands;
using Dispatcher.Controls.Converters;
using Dispatcher.Controls.Helpers;
using Interfaces.UI.Interfaces;
using Garvifen.BusinessObjects.CommunalProperties;
using Utilities;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Controls.Inputs
{
    using log4net;

    public class RegexMaskedLabel : BaseLabel, ITextInput, IBaseInput
    {
        #region DP
        /// <summary>
        /// Regex that each candidate raw value must match to be accepted; an empty mask accepts
        /// everything. Changing it discards the current raw value.
        /// </summary>
        public static readonly DependencyProperty ProcessMaskProperty =
            DependencyProperty.Register("ProcessMask", typeof(String), typeof(RegexMaskedLabel),
                                        new UIPropertyMetadata(string.Empty, OnProcessMaskChanged, null));

        /// <summary>
        /// Regex that marks the raw value as full. Once it matches, more input is accepted only if
        /// the extended value still passes ProcessMask.
        /// </summary>
        public static readonly DependencyProperty FullMaskProperty =
            DependencyProperty.Register("FullMask", typeof(String), typeof(RegexMaskedLabel),
                                        new UIPropertyMetadata(string.Empty));

        /// <summary>
        /// Regex tested against the displayed Content, not the raw value, to compute IsComplete.
        /// </summary>
        public static readonly DependencyProperty CompleteMaskProperty =
            DependencyProperty.Register("CompleteMask", typeof(string), typeof(RegexMaskedLabel),
                                        new PropertyMetadata(string.Empty, PropertyChangedCallback));

        public static readonly DependencyProperty CueTextProperty =
            DependencyProperty.Register("CueText", typeof(string), typeof(RegexMaskedLabel),
                                        new PropertyMetadata(null, PropertyChangedCallback));

        /// <summary>
        /// Template for the displayed text: each MaskChar slot is filled with the next raw
        /// character, and every other character is copied unchanged.
        /// </summary>
        public static readonly DependencyProperty DisplayPatternProperty =
            DependencyProperty.Register("DisplayPattern", typeof(string), typeof(RegexMaskedLabel),
                                        new PropertyMetadata(null, DisplayPatternPropertyChangedCallback));

        public static readonly DependencyProperty MaxCharsProperty =
            DependencyProperty.Register("MaxChars", typeof(int?), typeof(RegexMaskedLabel));

        public static readonly DependencyProperty AutoShiftProperty =
            DependencyProperty.Register("AutoShift", typeof(bool), typeof(RegexMaskedLabel), new PropertyMetadata(false));

        public static readonly DependencyProperty CapsLockedProperty =
            DependencyProperty.Register("CapsLocked", typeof(bool), typeof(RegexMaskedLabel), new PropertyMetadata(false));

        /// <summary>
        /// Key passed to TextDataEncoder when Content is mirrored into Text; while it is non-empty,
        /// outside changes to Text are not replayed as input.
        /// </summary>
        public static readonly DependencyProperty PublicKeyToCryptProperty =
            DependencyProperty.Register("PublicKeyToCrypt", typeof(string), typeof(RegexMaskedLabel), new PropertyMetadata(null, PublicKeyToCryptPropertyChangedCallback));

        private readonly ILog logger = LogManager.GetLogger(typeof (RegexMaskedLabel));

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

        public string CueText
        {
            get { return (string)GetValue(CueTextProperty); }
            set { SetValue(CueTextProperty, value); }
        }

        public string DisplayPattern
        {
            get { return (string)GetValue(DisplayPatternProperty); }
            set { SetValue(DisplayPatternProperty, value); }
        }

        private static void DisplayPatternPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var maskedLabel = dependencyObject as RegexMaskedLabel;
            if (maskedLabel == null)
                return;
            // Redraws Content with the new pattern and re-checks completeness.
            maskedLabel.Content = maskedLabel.DisplayValue;
            maskedLabel.UpdateIsComplete();
        }

        public void SetHighlight(bool value)
        {
            if (DisableHighlight)
                return;

            IsHighlighted = value;
        }

        public int? MaxChars
        {
            get { return (int?)GetValue(MaxCharsProperty); }
            set { SetValue(MaxCharsProperty, value); }
        }

        private static void OnProcessMaskChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var maskedLabel = d as RegexMaskedLabel;
            if (maskedLabel != null)
            {
                maskedLabel.UpdateProcessMask();
                maskedLabel.NotifyPropertyChanged("Text");
            }
        }

        private void UpdateProcessMask()
        {
            if (string.IsNullOrEmpty(Value))
            {
                return;
            }

            // A new ProcessMask drops the held raw value, so input is entered again under the new
            // rule, and Content is redrawn.
            Value = string.Empty;
            UpdateContentValue();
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

        /// <summary>
        /// Raw input without pattern characters; IsEmpty is based on this, not on Content.
        /// </summary>
        public string UnmaskedText { get { return Value; } }

        private static void PublicKeyToCryptPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            var maskedControl = (RegexMaskedLabel) d;
            // Only raises a notification; Text is encoded with the new key the next time Content
            // changes.
            maskedControl.NotifyPropertyChanged("PublicKeyToCrypt");
        }

        public string PublicKeyToCrypt
        {
            get { return (string)GetValue(PublicKeyToCryptProperty); }
            set { SetValue(PublicKeyToCryptProperty, value); }
        }

        public bool IsEmpty
        {
            get { return string.IsNullOrEmpty(UnmaskedText); }
        }

        public static readonly DependencyProperty CultureProperty =
            DependencyProperty.Register("Culture", typeof(CultureInfo), typeof(RegexMaskedLabel), new PropertyMetadata(null));

        public static readonly DependencyProperty LabelTextTextProperty =
            DependencyProperty.Register("LabelText", typeof(string), typeof(RegexMaskedLabel), new PropertyMetadata(null));

        public static readonly DependencyProperty IsActiveProperty =
            DependencyProperty.Register("IsActive", typeof(bool), typeof(RegexMaskedLabel), new PropertyMetadata(false));

        public static readonly DependencyProperty InputIconProperty =
            DependencyProperty.Register("InputIcon", typeof(InputIcon), typeof(RegexMaskedLabel), new PropertyMetadata(InputIcon.None));

        /// <summary>
        /// Backing field for Value, the raw typed characters.
        /// </summary>
        private string str = string.Empty;

        public string LabelText
        {
            get { return (string)GetValue(LabelTextTextProperty); }
            set { SetValue(LabelTextTextProperty, value); }
        }

        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }

        public InputIcon InputIcon
        {
            get { return (InputIcon)GetValue(InputIconProperty); }
            set { SetValue(InputIconProperty, value); }
        }

        public CultureInfo Culture
        {
            get { return (CultureInfo)GetValue(CultureProperty); }
            set { SetValue(CultureProperty, value); }
        }

        public static readonly DependencyProperty IsPasswordProperty =
            DependencyProperty.Register("IsPassword", typeof(bool), typeof(RegexMaskedLabel));

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(RegexMaskedLabel), new PropertyMetadata(string.Empty,
                                                                                                               TextChangedCallback));

        public string Text
        {
            get { return ((string)GetValue(TextProperty)) ?? string.Empty; }
            // Null is ignored. The setter never writes TextProperty itself: it replays the value
            // through ClearAll and Add, and OnContentChanged then refreshes TextProperty from the
            // new Content.
            set { if (value == null)
                      return;
                SetTextValue(value);
            }
        }

        private void SetTextValue(string value)
        {
            ClearAll(); 
            Add(value);
        }

        #endregion

        #region Constructors

        static RegexMaskedLabel()
        {
            ContentProperty.OverrideMetadata(typeof(RegexMaskedLabel), new FrameworkPropertyMetadata(string.Empty, OnContentChanged, CoerceValueCallback));
        }

        private static object CoerceValueCallback(DependencyObject dependencyObject, object baseValue)
        {
            var regexMaskedLabel = (RegexMaskedLabel) dependencyObject;
            // Empty content is replaced by DisplayPattern, so an empty input still shows its
            // template; a null content with no pattern becomes an empty string.
            if (String.IsNullOrEmpty(baseValue.SafeString()) && regexMaskedLabel.DisplayPattern != null)
            {
                return regexMaskedLabel.DisplayPattern;   
            }
            return baseValue ?? string.Empty;
        }

        private static void OnContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var regexMaskedLabel = (RegexMaskedLabel) d;
            if (e.NewValue != e.OldValue)
            {
                // Text receives the displayed content after TextDataEncoder.EncodeData with
                // PublicKeyToCrypt, not the raw Value.
                regexMaskedLabel.SetValue(TextProperty, TextDataEncoder.EncodeData(regexMaskedLabel.Content.SafeString(), regexMaskedLabel.PublicKeyToCrypt));
                regexMaskedLabel.UpdateIsComplete();
            }
        }
        #endregion

        #region Public methods

        public const Char DefaultMaskChar = '•';
        private Char? _maskChar;
        public string PlaceHolderText { get; set; }

        public Char MaskChar
        {
            // Derived from DisplayPattern on first read, with DefaultMaskChar as the fallback, and
            // cached in _maskChar until OnPropertyUpdated clears it.
            get { return (_maskChar = _maskChar ?? MaskHelpers.GetPatternChar(DisplayPattern, DefaultMaskChar)).Value; }
        }

        /// <summary>
        /// When Value is non-empty, a newline in DisplayPattern is replaced with the whole raw
        /// value after the slots have been filled.
        /// </summary>
        const string MaskWholeValue = "\n";

        /// <summary>
        /// Removes from a multi-character input each character that equals the DisplayPattern
        /// character at the same index. It walks from the end so earlier indices stay valid. With
        /// pattern "+7 (•••)" and text "+7 (123)", ')' at index 7 and then "+7 (" at indices 3 to 0
        /// are removed, leaving "123".
        /// </summary>
        private string UnstripMask(string value)
        {
            string text = value ?? string.Empty;
            string mask = DisplayPattern ?? string.Empty;

            if (mask.Length == 0)
                return text;

            for (int i = text.Length - 1; i >= 0; i--)
                if (i < mask.Length && text[i] == mask[i])
                    text = text.Remove(i, 1);
            return text;
        }

        private void InputInProcess()
        {
            HasError = false;
        }

        private void InputError()
        {
            HasError = true;
        }

        private void InputComplete()
        {
            NotifyPropertyChanged("IsComplete");
        }

        private void InputIncomplete()
        {
            NotifyPropertyChanged("IsComplete");
        }

        /// <summary>
        /// Clears the error flag only when the raw value is full by FullMask.
        /// </summary>
        public void ResetHasError()
        {
            if (HasError && IsFull)
                HasError = false;
        }

        /// <summary>
        /// Removes the last raw character only; the pattern characters in Content are redrawn by
        /// UpdateContentValue.
        /// </summary>
        public void ClearLast()
        {
            if (Value.Length > 0)
                Value = Value.Remove(Value.Length - 1);

            UpdateContentValue();
        }

        public void ClearAll()
        {
            Value = string.Empty;
            UpdateContentValue();
        }

        public void Add(string value)
        {
            // Input stops once MaxChars raw characters are held, and null values are ignored.
            if ((MaxChars.HasValue && Value.Length >= MaxChars) || value == null)
            {
                return;
            }

            bool isFull = false;
            // Input is accepted while the value is not full; after that, it is accepted only if
            // the extended raw value still matches ProcessMask, and isFull records the result of
            // that second check.
            if (!IsFull || (IsFull && (isFull = CanProceed(Value + value))))
            {
                // AddValue may reject the characters, which HasError then reports; Content is
                // redrawn in both cases.
                if (AddValue(value))
                {
                    InputInProcess();
                }
                else
                {
                    InputError();
                }
                Content = DisplayValue;
                if (IsComplete)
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
                // Reached when the value is full and the extended value fails ProcessMask.
                if (isFull)
                {
                    InputComplete();
                }
                else
                {
                    InputError();
                }
            }
        }

        private bool AddValue(string value)
        {
            // Only multi-character input, such as a text replayed through Text, has its pattern
            // characters stripped; a single key is taken unchanged.
            if (value.Length > 1)
            {
                value = UnstripMask(value);
            }

            if (string.IsNullOrEmpty(value))
            {
                // Input made only of pattern characters counts as success and leaves Value
                // unchanged.
                return true;
            }

            string newValue = Value + value;

            // ProcessMask is tested against the whole new raw value, not only the added part.
            // Regex.IsMatch succeeds when the pattern matches anywhere in the string unless the
            // pattern is anchored.
            bool isValid = CanProceed(newValue);
            if (isValid)
                Value = newValue;

            return isValid;
        }

        private bool IsFull
        {
            get
            {
                var result = false;

                // Without a FullMask the value never counts as full; an invalid pattern is logged
                // and also yields false.
                if (String.IsNullOrEmpty(FullMask))
                {
                    return false;
                }

                try
                {
                    result = Regex.IsMatch(Value, FullMask);
                }
                catch (ArgumentException argumentException)
                {
                    logger.ErrorFormat("Невалидные параматры с базы данных для FullMask {0}", argumentException.Message);
                }
                return result;
            }
        }

        private void UpdateIsComplete()
        {
            bool isComplete = false;
            string value = Content.SafeString();
            if (!string.IsNullOrEmpty(CompleteMask))
            {
                try
                {
                    // CompleteMask is checked against the displayed text, pattern characters
                    // included; an empty or invalid mask leaves IsComplete false.
                    isComplete = Regex.IsMatch(value, CompleteMask);
                }
                catch (ArgumentException argumentException)
                {
                    logger.ErrorFormat("Невалидные параматры с базы данных для CompleteMask {0}", argumentException.Message);   
                }
            }
            IsComplete = isComplete;
        }

        private bool CanProceed(string value)
        {
            var result = false;
            // An empty ProcessMask accepts any input, while an invalid one is logged and rejects
            // every input.
            if (String.IsNullOrEmpty(ProcessMask))
            {
                return true;
            }

            try
            {
                result = Regex.IsMatch(value, ProcessMask);  
            }
            catch (ArgumentException argumentException)
            {
                logger.ErrorFormat("Невалидные параматры с базы данных для ProcessMask {0}", argumentException.Message);
            }

            return result;
        }

        /// <summary>
        /// Shared redraw after a clear: rebuilds Content, clears HasError and raises the IsComplete
        /// notification.
        /// </summary>
        private void UpdateContentValue()
        {
            Content = DisplayValue;
            InputInProcess();

            if (IsComplete)
            {
                InputComplete();
            }
            else
            {
                InputIncomplete();
            }
        }

        /// <summary>
        /// Builds the displayed text from Value and DisplayPattern and, as a side effect, sets
        /// PatternStartPosition and PatternLength for the current state on every read.
        /// </summary>
        private string DisplayValue
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                string pattern = DisplayPattern;

                if (string.IsNullOrEmpty(pattern))
                {
                    sb.Append(Value);
                    PatternStartPosition = 0;
                    PatternLength = 0;
                }
                else if (string.IsNullOrEmpty(Value))
                {
                    // With no raw value the bare pattern is shown, and the pattern region starts
                    // at the first MaskChar; with mask char '•', "(••)" gives start 1 and length
                    // 3.
                    sb.Append(pattern);
                    if (pattern.IndexOf(MaskChar) == -1)
                    {
                        PatternStartPosition = 0;
                        PatternLength = 0;
                    }
                    else
                    {
                        PatternStartPosition = pattern.IndexOf(MaskChar);
                        PatternLength = pattern.Length - PatternStartPosition;
                    }
                }
                else
                {
                    int CharIndex = 0;
                    int ReplacementIndex = 0;

                    // Fills MaskChar slots from left to right with raw characters; raw characters
                    // beyond the number of slots are not placed by this loop. With mask char '•',
                    // pattern "(••)-••" and value "123" give "(12)-3•". ReplacementIndex ends at
                    // 5, so PatternStartPosition is 6 and PatternLength is 2.
                    for (int i = 0; i < pattern.Length; i++)
                    {
                        char c = pattern[i];
                        if (c == MaskChar && Value.Length > CharIndex)
                        {
                            sb.Append(Value[CharIndex++]);
                            ReplacementIndex = i;
                        }
                        else
                        {
                            sb.Append(c);
                        }
                    }

                    // Position just after the last filled slot; if no slot was filled, it is 1.
                    PatternStartPosition = ReplacementIndex + 1;

                    PatternLength = pattern.Length - ReplacementIndex;
                    sb = sb.Replace(MaskWholeValue, Value);
                }

                return sb.ToString();
            }
        }


        private static void TextChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var maskedLabel = (RegexMaskedLabel)d;
            
            if (e.NewValue != null)
            {
                // With an encryption key set, Text holds encoded content, so changes to it are not
                // replayed as input.
                if (string.IsNullOrEmpty(maskedLabel.PublicKeyToCrypt))
                {
                    // Replays the new text when it is not the object held as Content, or when no
                    // raw value is held yet.
                    if (maskedLabel.Content != e.NewValue || string.IsNullOrEmpty(maskedLabel.Value))
                        maskedLabel.SetTextValue(e.NewValue.SafeString());
                }
            }
            maskedLabel.NotifyPropertyChanged("Text");
        }

        public bool IsPassword
        {
            get { return (bool)GetValue(IsPasswordProperty); }
            set { SetValue(IsPasswordProperty, value); }
        }

        private string Value { get { return str; } set { str = value; } }

        #endregion

        #region Overrides

        public override void OnPropertyUpdated(DependencyPropertyChangedEventArgs args)
        {
            
            // A new CompleteMask is applied at once to the current Content.
            if (args.Property == CompleteMaskProperty)
            {
                UpdateIsComplete();
            }

            if (args.Property == DisplayPatternProperty)
            {
                // Drops the cached MaskChar so the next read derives it from the new pattern.
                _maskChar = null;
            }

            base.OnPropertyUpdated(args);
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            // A click on the label raises the input-started event before the base mouse handling
            // runs.
            RaiseInputStartedEvent(this);
            base.OnMouseUp(e);
        }

        #endregion

        /// <summary>
        /// Maps IBaseInput.Tag onto the element's own Tag.
        /// </summary>
        object IBaseInput.Tag
        {
            get
            {
                return Tag;
            }
            set
            {
                Tag = value;
            }
        }
    }
}
