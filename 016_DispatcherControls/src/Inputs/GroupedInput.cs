/*
 * Lets the user enter digits split across several child ITextInput controls, which are collected
 * from the template's PART_Host grid. Add feeds characters into the current child and moves to the
 * next one once it is complete, and ClearLast walks back the same way. Text joins the children's
 * texts, and setting Text cuts the value into DigitCount-sized chunks, one per child. InputText
 * mirrors Text in both directions through OnPropertyUpdated. Children's PropertyChanged events
 * drive IsComplete, IsEmpty notifications and Bin. Until OnApplyTemplate has run, Inputs is null
 * and most operations return early.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using Dispatcher.Controls.Base;
using Dispatcher.Controls.Helpers;
using Interfaces;
using Interfaces.UI.Interfaces;
using Garvifen.BusinessObjects.Enums;
using Utilities;
using Utilities.ExtensionHelpers;
using Binding = System.Windows.Data.Binding;
using Application = System.Windows.Application;

namespace Dispatcher.Controls.Inputs
{
    public class GroupedInput : BaseControl, IBaseInput, INotifyPropertyChanged
    {
        /// <summary>
        /// Children found in PART_Host, in panel order. Null until the template has been applied.
        /// </summary>
        private ITextInput[] _inputs;
        /// <summary>
        /// Placeholder character of display patterns. It is stripped from the text before the
        /// ProcessMask check and the Bin length check.
        /// </summary>
        public const char DefaultMaskChar = '•';

        public static readonly DependencyProperty ProcessMaskProperty = DependencyProperty.Register(
            nameof(ProcessMask), typeof(string), typeof(GroupedInput), new PropertyMetadata(default(string), PropertyChangedCallback));


        public static readonly DependencyProperty CompleteMaskProperty = DependencyProperty.Register(
            nameof(CompleteMask), typeof(string), typeof(GroupedInput), new PropertyMetadata(default(string), PropertyChangedCallback));


        public static readonly DependencyProperty FullMaskProperty = DependencyProperty.Register(
            nameof(FullMask), typeof(string), typeof(GroupedInput), new PropertyMetadata(default(string), PropertyChangedCallback));

        public static readonly DependencyProperty DisplayPatternProperty = DependencyProperty.Register(
            nameof(DisplayPattern), typeof(string), typeof(GroupedInput), new PropertyMetadata(default(string), PropertyChangedCallback));

        /// <summary>
        /// Chunk size for each child. Changing it also resets DisplayPattern to that many mask
        /// characters, in OnPropertyUpdated.
        /// </summary>
        public static readonly DependencyProperty DigitCountProperty = DependencyProperty.Register(
            nameof(DigitCount), typeof(int), typeof(GroupedInput), new PropertyMetadata(default(int), PropertyChangedCallback));


        public static readonly DependencyProperty InputTextProperty = DependencyProperty.Register(
            nameof(InputText), typeof(string), typeof(GroupedInput), new PropertyMetadata(default(string), PropertyChangedCallback));

        public static readonly DependencyProperty BinProperty = DependencyProperty.Register(
            nameof(Bin), typeof(string), typeof(GroupedInput), new PropertyMetadata(default(string), PropertyChangedCallback));


        /// <summary>
        /// Defaults to true. When false, SetIsHighlighted leaves the children's IsHighlighted
        /// untouched.
        /// </summary>
        public static readonly DependencyProperty IsHighlightFloatingProperty = DependencyProperty.Register(nameof(IsHighlightFloating),
            typeof(bool), typeof(GroupedInput), new PropertyMetadata(true));

        public static readonly DependencyProperty DisableMaskProperty = DependencyProperty.Register(
            nameof(DisableMask), typeof(bool), typeof(GroupedInput), new PropertyMetadata(false, PropertyChangedCallback));

        public string ProcessMask
        {
            get { return (string)GetValue(ProcessMaskProperty); }
            set { SetValue(ProcessMaskProperty, value); }
        }

        public string CompleteMask
        {
            get { return (string)GetValue(CompleteMaskProperty); }
            set { SetValue(CompleteMaskProperty, value); }
        }

        public string FullMask
        {
            get { return (string)GetValue(FullMaskProperty); }
            set { SetValue(FullMaskProperty, value); }
        }

        public string DisplayPattern
        {
            get { return (string)GetValue(DisplayPatternProperty); }
            set { SetValue(DisplayPatternProperty, value); }
        }

        public int DigitCount
        {
            get { return (int)GetValue(DigitCountProperty); }
            set { SetValue(DigitCountProperty, value); }
        }

        public string InputText
        {
            get { return (string)GetValue(InputTextProperty); }
            set { SetValue(InputTextProperty, value); }
        }

        public string Bin
        {
            get { return (string)GetValue(BinProperty); }
            set { SetValue(BinProperty, value); }
        }

        public bool IsHighlightFloating
        {
            get { return (bool)GetValue(IsHighlightFloatingProperty); }
            set { SetValue(IsHighlightFloatingProperty, value); }
        }

        public bool DisableMask
        {
            get { return (bool)GetValue(DisableMaskProperty); }
            set { SetValue(DisableMaskProperty, value); }
        }

        static GroupedInput()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(GroupedInput), new FrameworkPropertyMetadata(typeof(GroupedInput)));
        }

        private ITextInput[] Inputs
        {
            get { return _inputs; }
            // Subscribes to every child's PropertyChanged and resets the index to 0, which also
            // refreshes the highlight.
            set
            {
                _inputs = value;
                foreach (var input in _inputs)
                {
                    input.PropertyChanged += TextInputPropertyChanged;
                }

                CurrentInputIdx = 0;
            }
        }

        private int InputCount => Inputs?.Length ?? 0;

        private int _currentInputIdx;

        private int CurrentInputIdx
        {
            get { return _currentInputIdx; }
            set
            {
                // Clamps into the child range. With 4 children, 5 becomes 3 and -1 becomes 0; with
                // no children, max(-1, 0) gives 0.
                _currentInputIdx = Math.Max(Math.Min(value, InputCount - 1), 0);
                SetIsHighlighted();
            }
        }

        /// <summary>
        /// Clears every child's highlight and then marks only the current one. Children must derive
        /// from BaseLabel for the casts to succeed.
        /// </summary>
        private void SetIsHighlighted()
        {
            if (!IsHighlightFloating)
            {
                return;
            }

            Inputs.Foreach(input => ((BaseLabel)input).IsHighlighted = false);
            ((BaseLabel)CurrentInput).IsHighlighted = true;
        }

        private ITextInput CurrentInput => Inputs?.ElementAtOrDefault(CurrentInputIdx);

        public static readonly DependencyProperty IsCompleteProperty = DependencyProperty.Register(
            nameof(IsComplete), typeof(bool), typeof(GroupedInput), new PropertyMetadata(default(bool), PropertyChangedCallback));


        /// <summary>
        /// Collects the children and, unless DisableMask is set, gives each one masks built from
        /// DigitCount. It then pushes any InputText set earlier into the children, because the Text
        /// setter ignores values while Inputs is null.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // If the part is missing or is not a Grid, Inputs keeps its previous value.
            var panel = Template.FindName("PART_Host", this) as Grid;
            if (panel is not null)
            {
                Inputs = panel.Children.OfType<ITextInput>().ToArray();
            }

            if (!DisableMask)
            {
                if (string.IsNullOrEmpty(DisplayPattern))
                {
                    for (int i = 0; i < Inputs.Length; i++)
                    {
                        // With DigitCount 4, the interpolated string yields ^\d{4}$, so a child
                        // counts as complete only with exactly four digits.
                        Inputs[i].CompleteMask = Inputs[i].FullMask = $@"^\d{{{DigitCount}}}$";
                        // With DigitCount 4, this yields ^\d{0,4}$, which accepts zero to four
                        // digits while typing.
                        Inputs[i].ProcessMask = $@"^\d{{{0},{DigitCount}}}$";
                    }

                    if (!string.IsNullOrEmpty(InputText) && InputText != Text)
                    {
                        Text = InputText;
                    }

                    return;
                }

                // Replaces the character that MaskHelpers.GetPatternChar reports for this pattern
                // with DefaultMaskChar, so later stripping and trimming only need to know one
                // character.
                DisplayPattern = DisplayPattern?.Replace(MaskHelpers.GetPatternChar(DisplayPattern, DefaultMaskChar), DefaultMaskChar);
                // With DigitCount 4 and a pattern of "••••" (the value OnPropertyUpdated builds),
                // the split yields one piece, and every child gets that same piece. Any other
                // number of pieces must be at least the number of children.
                var parts = Split(DisplayPattern, DigitCount);

                for (int i = 0; i < Inputs.Length; i++)
                {
                    Inputs[i].DisplayPattern = parts[parts.Length == 1 ? 0 : i];
                    Inputs[i].CompleteMask = Inputs[i].FullMask = $@"^\d{{{DigitCount}}}$";
                    Inputs[i].ProcessMask = $@"^\d{{{0},{DigitCount}}}$";
                }
            }

            if (!string.IsNullOrEmpty(InputText) && InputText != Text)
            {
                Text = InputText;
            }
        }

        /// <summary>
        /// Ceiling division gives the chunk count: "123456789" with size 4 gives (9+3)/4 = 3
        /// chunks, "1234", "5678" and "9". An empty string gives no chunks.
        /// </summary>
        private static string[] Split(string str, int chunkSize)
        {
            return Enumerable.Range(0, (str.Length + chunkSize - 1) / chunkSize)
                .Select(i => str.Substring(i * chunkSize, Math.Min(chunkSize, str.Length - i * chunkSize)))
                .ToArray();
        }

        /// <summary>
        /// Property names are matched through this class's own members, which share their names
        /// with the children's IsComplete, IsEmpty and Text properties.
        /// </summary>
        private void TextInputPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
            case nameof(IsComplete):
                UpdateIsComplete();
                break;
            case nameof(IsEmpty):
                NotifyPropertyChanged(nameof(IsEmpty));
                break;
            case nameof(Text):
                UpdateBin();
                break;
            }
        }

        /// <summary>
        /// The whole text plus the new value is first checked against ProcessMask. If the current
        /// child is already complete, the index advances and the call repeats on the next child. On
        /// the last complete child the value is dropped. For example, with the first child holding
        /// "1234" and DigitCount 4, Add("5") lands in the second child.
        /// </summary>
        public void Add(string value)
        {
            if (CanProceed(Text + value))
            {
                if (CurrentInput != null && CurrentInput.IsComplete)
                {
                    if (CurrentInputIdx + 1 >= InputCount)
                    {
                        return;
                    }

                    CurrentInputIdx ++;
                    Add(value);
                }
                else
                {
                    CurrentInput?.Add(value);
                }

                InputText = Text;
            }
        }

        private bool CanProceed(string value)
        {
            // With a display pattern, mask characters are removed so that only typed characters
            // are matched. An empty result or an unset ProcessMask always passes.
            var checkValue = string.IsNullOrEmpty(DisplayPattern) ? value : value.Replace(DefaultMaskChar.ToString(), string.Empty);
            if (string.IsNullOrEmpty(checkValue) || string.IsNullOrEmpty(ProcessMask))
            {
                return true;
            }

            return Regex.IsMatch(checkValue, ProcessMask);
        }

        private void UpdateBin()
        {
            // Trailing mask characters are trimmed so that only entered characters count toward
            // the length.
            var value = string.IsNullOrEmpty(DisplayPattern) ? Text : Text.TrimEnd(DefaultMaskChar);
            var binLength = 8;
            // The text is captured into Bin when it reaches exactly 8 characters and Bin is still
            // empty. It is cleared only when the length drops back to 7. Other lengths, such as 9,
            // leave Bin as it is.
            if (value.Length is var length && length == binLength && string.IsNullOrEmpty(Bin))
            {
                Bin = value;
            }
            else if (length == binLength - 1 && !string.IsNullOrEmpty(Bin))
            {
                Bin = string.Empty;
            }
        }

        /// <summary>
        /// Mirrors Add in reverse. An empty current child moves the index back and repeats, and on
        /// the first child nothing happens. InputText is then synced from the joined text.
        /// </summary>
        public void ClearLast()
        {
            if (CurrentInput != null && CurrentInput.IsEmpty)
            {
                if (CurrentInputIdx <= 0)
                {
                    return;
                }

                CurrentInputIdx--;
                ClearLast();
            }
            else
            {
                CurrentInput?.ClearLast();
            }

            InputText = Text;
        }

        /// <summary>
        /// Besides clearing every child, this resets the index and Bin explicitly, because children
        /// cleared while already empty may raise no Text change to update Bin.
        /// </summary>
        public void ClearAll()
        {
            if (Inputs == null)
            {
                return;
            }

            foreach (var i in Inputs)
            {
                i.ClearAll();
            }

            CurrentInputIdx = 0;
            InputText = Text;
            Bin = string.Empty;
        }

        /// <summary>
        /// Forwards straight to each child and is independent of the floating highlight kept by
        /// SetIsHighlighted.
        /// </summary>
        public void SetHighlight(bool value)
        {
            if (Inputs == null)
            {
                return;
            }

            foreach (var input in Inputs)
            {
                input.SetHighlight(value);
            }
        }

        public int? MaxChars { get; set; }

        public string Text
        {
            get
            {
                // The children's texts are joined with TextSeparator, which is empty by default.
                // The result is null while there are no children.
                return Inputs?.Select(o => o.Text).AggregatedStringWithSeparator(TextSeparator);
            }
            set
            {
                if (Inputs == null)
                {
                    return;
                }

                if (Text == value)
                {
                    return;
                }

                var val = value;
                // Null values and a non-positive DigitCount are ignored, so Split is never called
                // with a zero chunk size.
                if (val == null || DigitCount <= 0)
                {
                    return;
                }

                // With 3 children, DigitCount 4 and the value "123456", the children get "1234"
                // and "56", and the third is cleared.
                var parts = Split(val, DigitCount);
                var ppLength = Math.Min(InputCount, parts.Length);
                for (int i = 0; i < ppLength; i++)
                {
                    Inputs[i].Text = parts[i];
                }

                for (int i = ppLength; i < InputCount; i++)
                {
                    Inputs[i].ClearAll();
                }

                var o = Inputs;
                // The index moves to the first incomplete child, or to the last child when all are
                // complete; in the example above, to index 1.
                CurrentInputIdx = Array.IndexOf(o, Inputs?.FirstOrDefault(x => !x.IsComplete) ?? Inputs.Last());
                // Skipping an unchanged InputText stops the loop with OnPropertyUpdated, which
                // writes InputText back into Text.
                if (InputText == value)
                {
                    return;
                }

                InputText = value;
            }
        }


		public bool IsEmpty => string.IsNullOrEmpty(Text);

        public bool IsComplete
        {
            get => (bool)GetValue(IsCompleteProperty);
            set
            {
                SetValue(IsCompleteProperty, value);
            }
        }

        /// <summary>
        /// When CompleteMask and text are both present, the joined text must match the mask and
        /// every child must be complete. Otherwise every child being complete is enough, and with
        /// no children the result is false.
        /// </summary>
        private bool GetIsComplete()
        {
            bool retValue = false;

            if (!string.IsNullOrEmpty(CompleteMask) && !string.IsNullOrEmpty(Text))
            {
                retValue = Regex.IsMatch(Text, CompleteMask);
                return (Inputs?.All(o => o.IsComplete) ?? false) && retValue;
            }

            if (Inputs is not null)
            {
                return Inputs.All(o => o.IsComplete);
            }

            return false;
        }

        private void UpdateIsComplete()
        {
            IsComplete = GetIsComplete();
        }

        public string TextSeparator { get; set; } = string.Empty;

        public KeyboardType InputType { get; set; }

        /// <summary>
        /// A DigitCount change rebuilds DisplayPattern, for example 4 gives "••••". An InputText
        /// change is copied into Text unless equal, which stops the two properties from updating
        /// each other endlessly.
        /// </summary>
        public override void OnPropertyUpdated(DependencyPropertyChangedEventArgs args)
        {
            if (args.Property == DigitCountProperty)
            {
                DisplayPattern = new string(DefaultMaskChar, DigitCount);
            }

            if (args.Property != InputTextProperty)
            {
                return;
            }

            var o = args.NewValue as string;
            if (Text == o)
            {
                return;
            }

            Text = args.NewValue as string;
        }

        /// <summary>
        /// Implemented explicitly, so IBaseInput callers read and write the element's own Tag.
        /// </summary>
        object IBaseInput.Tag
        {
            get => Tag;
            set => Tag = value;
        }
    }
}
