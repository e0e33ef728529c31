/*
 * A WPF control that takes a numeric code as several digit groups, each an ITextInput child found
 * in the template's PART_Host grid. Add and ClearLast send each keystroke to the current group,
 * moving forward once a group is complete and back once it is empty. Reading Text joins the
 * groups' text with TextSeparator and copies the result into InputText. Setting Text cuts the
 * value into DigitCount-sized pieces, one per group. Child property changes trigger a new
 * IsComplete and are passed on as IsEmpty, and none of this works until OnApplyTemplate has filled
 * Inputs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using Garvifen.BusinessObjects.Enums;
using Dispatcher.Controls.Base;
using Interfaces.UI.Interfaces;
using Utilities;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Controls.Inputs
{
    /// <summary>
    /// Groups child text inputs into one entry whose text, completeness and current group are
    /// worked out from the children.
    /// </summary>
    public class DoubleGroupedInput : BaseControl, IBaseInput, INotifyPropertyChanged
    {
        /// <summary>
        /// Assigned only through the Inputs property, so every array stored here has its children's
        /// PropertyChanged subscribed.
        /// </summary>
        private ITextInput[] inputs;

        /// <summary>
        /// Every property here registers the same PropertyChangedCallback, and OnPropertyUpdated
        /// below reacts only when DigitCount changes.
        /// </summary>
        public static readonly DependencyProperty ProcessMaskProperty = DependencyProperty.Register("ProcessMask", typeof(string), typeof (DoubleGroupedInput), new PropertyMetadata(default(string), PropertyChangedCallback));
        public static readonly DependencyProperty CompleteMaskProperty = DependencyProperty.Register("CompleteMask", typeof(string), typeof (DoubleGroupedInput), new PropertyMetadata(default(string), PropertyChangedCallback));
        public static readonly DependencyProperty FullMaskProperty = DependencyProperty.Register("FullMask", typeof(string), typeof (DoubleGroupedInput), new PropertyMetadata(default(string), PropertyChangedCallback));
        public static readonly DependencyProperty DisplayPatternProperty = DependencyProperty.Register("DisplayPattern", typeof(string), typeof (DoubleGroupedInput), new PropertyMetadata(default(string), PropertyChangedCallback));
        public static readonly DependencyProperty DigitCountProperty = DependencyProperty.Register("DigitCount", typeof(int), typeof (DoubleGroupedInput), new PropertyMetadata(default(int), PropertyChangedCallback));
        public static readonly DependencyProperty ManualInputSelectionIsEnabledProperty = DependencyProperty.Register("ManualInputSelectionIsEnabled", typeof(bool), typeof (DoubleGroupedInput), new PropertyMetadata(default(bool), PropertyChangedCallback));
        public static readonly DependencyProperty InputTextProperty = DependencyProperty.Register("InputText", typeof(string), typeof(DoubleGroupedInput), new PropertyMetadata(default(string), PropertyChangedCallback));
        public static readonly DependencyProperty FirstLabelTextProperty = DependencyProperty.Register("FirstLabelText", typeof(string), typeof(DoubleGroupedInput), new PropertyMetadata(default(string), PropertyChangedCallback));
        public static readonly DependencyProperty SecondLabelTextProperty = DependencyProperty.Register("SecondLabelText", typeof(string), typeof(DoubleGroupedInput), new PropertyMetadata(default(string), PropertyChangedCallback));
        public static readonly DependencyProperty FirstInputCompleteMaskProperty = DependencyProperty.Register("FirstInputCompleteMask", typeof(string), typeof(DoubleGroupedInput), new PropertyMetadata(default(string), PropertyChangedCallback));
        public static readonly DependencyProperty SecondInputCompleteMaskProperty = DependencyProperty.Register("SecondInputCompleteMask", typeof(string), typeof(DoubleGroupedInput), new PropertyMetadata(default(string), PropertyChangedCallback));
        public static readonly DependencyProperty FirstInputDisplayPatternProperty = DependencyProperty.Register("FirstInputDisplayPattern", typeof(string), typeof(DoubleGroupedInput), new PropertyMetadata(default(string), PropertyChangedCallback));
        public static readonly DependencyProperty SecondInputDisplayPatternProperty = DependencyProperty.Register("SecondInputDisplayPattern", typeof(string), typeof(DoubleGroupedInput), new PropertyMetadata(default(string), PropertyChangedCallback));
        public static readonly DependencyProperty FirstInputProcessMaskProperty = DependencyProperty.Register("FirstInputProcessMask", typeof(string), typeof(DoubleGroupedInput), new PropertyMetadata(default(string), PropertyChangedCallback));
        public static readonly DependencyProperty SecondInputProcessMaskProperty = DependencyProperty.Register("SecondInputProcessMask", typeof(string), typeof(DoubleGroupedInput), new PropertyMetadata(default(string), PropertyChangedCallback));

        /// <summary>
        /// Written only through CurrentInputIdx, which keeps it inside the valid range of Inputs.
        /// </summary>
        private int currentInputIdx;

        public static readonly DependencyProperty IsCompleteProperty = DependencyProperty.Register("IsComplete", typeof(bool), typeof(DoubleGroupedInput), new PropertyMetadata(default(bool), PropertyChangedCallback));

        static DoubleGroupedInput()
        {
            // Points the default style key at this type, so the control looks for its theme style
            // and template, and that template must supply PART_Host.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(DoubleGroupedInput),
                new FrameworkPropertyMetadata(typeof(DoubleGroupedInput)));
        }


        /// <summary>
        /// Empty by default, so the groups' text is joined with no character between them.
        /// </summary>
        private string textSeparator = string.Empty;

        public DoubleGroupedInput()
        {
            // The InputStarted handler is added on Loaded and removed on Unloaded, so a control
            // that is loaded several times keeps only one subscription.
            Loaded += DoubleGroupednputLoaded;
            Unloaded += DoubleGroupedInputUnloaded;
        }

        private void DoubleGroupedInputUnloaded(object sender, RoutedEventArgs e)
        {
            RemoveHandler(BaseLabel.InputStartedEvent, new RoutedEventHandler(InputStarted));
        }

        private void DoubleGroupednputLoaded(object sender, RoutedEventArgs e)
        {
            AddHandler(BaseLabel.InputStartedEvent, new RoutedEventHandler(InputStarted));
        }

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

        public bool ManualInputSelectionIsEnabled
        {
            get { return (bool)GetValue(ManualInputSelectionIsEnabledProperty); }
            set { SetValue(ManualInputSelectionIsEnabledProperty, value); }
        }

        /// <summary>
        /// Holds the last joined text, so OnApplyTemplate can put back a partly entered code when
        /// the template is applied again.
        /// </summary>
        public string InputText
        {
            get { return (string) GetValue(InputTextProperty); }
            set { SetValue(InputTextProperty, value); }
        }

        private ITextInput[] Inputs
        {
            get { return inputs; }
            set
            {
                // Subscribes to each child so that its IsComplete and IsEmpty changes reach
                // TextInputPropertyChanged.
                inputs = value;
                foreach (var input in inputs)
                {
                    input.PropertyChanged += TextInputPropertyChanged;
                }
                // Starting again at the first group also resets the highlight through the index
                // setter.
                CurrentInputIdx = 0;
            }
        }

        private int InputCount
        {
            // Zero when the template has not supplied inputs yet.
            get { return Inputs?.Length ?? 0; }
        }

        private int CurrentInputIdx
        {
            get { return currentInputIdx; }
            set
            {
                // Clamps the index to the range of Inputs: with two inputs, 5 becomes 1 and -1
                // becomes 0, and with no inputs it stays at 0.
                currentInputIdx = Math.Max(Math.Min(value, InputCount - 1), 0);
                SetIsHighlighted();
            }
        }

        private void SetIsHighlighted()
        {
            // The cast assumes every child is a BaseLabel and throws for any other ITextInput, and
            // the current group is then the only one left highlighted.
            Inputs.Foreach(input => ((BaseLabel)input).IsHighlighted = false);
            ((BaseLabel) CurrentInput).IsHighlighted = true;
        }

        private ITextInput CurrentInput
        {
            // Null when there are no inputs, which is why Add and ClearLast use CurrentInput?.
            get { return Inputs?.ElementAtOrDefault(CurrentInputIdx); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The template's PART_Host grid supplies the groups, and only its direct children that
            // implement ITextInput are taken.
            var host = Template.FindName("PART_Host", this) as Grid;
            if (host != null)
            {
                Inputs = host.Children.OfType<ITextInput>().ToArray();
            }
            // Per-group settings are used only when all six are non-empty and there are exactly
            // two inputs, and otherwise every group gets the same masks built from DigitCount.
            if ((!string.IsNullOrEmpty(FirstInputDisplayPattern) && !string.IsNullOrEmpty(SecondInputDisplayPattern)) && 
                    (!string.IsNullOrEmpty(FirstInputProcessMask) && !string.IsNullOrEmpty(SecondInputProcessMask)) 
                    && (!string.IsNullOrEmpty(FirstInputCompleteMask) && !string.IsNullOrEmpty(SecondInputCompleteMask)) && Inputs.Length == 2)
            {
                Inputs[0].DisplayPattern = FirstInputDisplayPattern;
                Inputs[0].CompleteMask = FirstInputCompleteMask;
                Inputs[0].ProcessMask = FirstInputProcessMask;

                Inputs[1].DisplayPattern = SecondInputDisplayPattern;
                Inputs[1].CompleteMask = SecondInputCompleteMask;
                Inputs[1].ProcessMask = SecondInputProcessMask;
            }
            else
            {
                // With no DisplayPattern each group only gets digit masks, and a code held in
                // InputText is put back into the new children.
                if (string.IsNullOrEmpty(DisplayPattern))
                {
                    for (var i = 0; i < Inputs.Length; i++)
                    {
                        // DigitCount 4 gives "^\d{4}$" for the complete and full masks and
                        // "^\d{0,4}$" for the process mask, so a group may hold anywhere from zero
                        // to four digits while typing.
                        Inputs[i].CompleteMask = Inputs[i].FullMask = $"^\\d{{{DigitCount}}}$";
                        Inputs[i].ProcessMask = $"^\\d{{{0},{DigitCount}}}$";
                    }
                    //restore text state if user left screen before enter full code
                    var savedText = InputText;
                    // The saved value is re-entered only when it differs from what the groups show
                    // now, since setting Text clears all groups first.
                    if (!string.IsNullOrEmpty(savedText) && savedText != Text)
                    {
                        Text = savedText;
                    }
                }
                else
                {
                    // Replaces the pattern character that MaskHelpers reports for DisplayPattern
                    // with a bullet, and stores the result back in the property.
                    DisplayPattern = DisplayPattern?.Replace(MaskHelpers.GetPatternChar(DisplayPattern, '•'), '•');
                    // Cuts the pattern into two-character chunks, one for each group as described
                    // below.
                    var patterns = Split(DisplayPattern, 2);

                    for (var i = 0; i < Inputs.Length; i++)
                    {
                        // Group i takes chunk i, and groups beyond the last chunk reuse the last
                        // chunk. With no chunks, every group takes the whole pattern.
                        Inputs[i].DisplayPattern = patterns.Length == 0 ? DisplayPattern : patterns[Math.Min(i, patterns.Length - 1)];
                        Inputs[i].CompleteMask = Inputs[i].FullMask = $"^\\d{{{DigitCount}}}$";
                        Inputs[i].ProcessMask = $"^\\d{{{0},{DigitCount}}}$";
                    }
                }
            }
        }

        private static string[] Split(string str, int chunkSize)
        {
            // Makes Length / chunkSize whole chunks and drops the rest, so "•••••" with size 2
            // gives "••" and "••", and a pattern shorter than the chunk size gives none.
            return Enumerable.Range(0, str.Length / chunkSize)
                .Select(i => str.Substring(i * chunkSize, chunkSize))
                .ToArray();
        }

        private void TextInputPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // The child's property name matches this control's IsComplete, so completeness is
                // worked out again across all groups.
                case nameof(IsComplete):
                    UpdateIsComplete();
                    break;
                case nameof(IsEmpty):
                    NotifyPropertyChanged(nameof(IsEmpty));
                    break;
            }
        }

        public void Add(string value)
        {
            // Once the current group is complete the value goes to the next group, and if the last
            // group is complete it is dropped.
            if (CurrentInput != null && CurrentInput.IsComplete)
            {
                if (CurrentInputIdx + 1 < InputCount)
                {
                    CurrentInputIdx++;
                    // The recursive call adds to the newly selected group, or moves on again if
                    // that group is already complete.
                    Add(value);
                }
            }
            else
            {
                CurrentInput?.Add(value);
            }
            // Copies the joined text into InputText after every keystroke, so IsEmpty and a later
            // template restore see the current code.
            InputText = Text;
        }
      
        public void ClearLast()
        {
            // When the current group is empty, the delete goes back to the previous group and
            // removes its last character, and at the first group it does nothing.
            if (CurrentInput != null && CurrentInput.IsEmpty)
            {
                if (CurrentInputIdx > 0)
                {
                    CurrentInputIdx--;
                    ClearLast();
                }
            }
            else
            {
                CurrentInput?.ClearLast();
            }
            InputText = Text;
        }

        public void ClearAll()
        {
            // Before the template is applied there are no groups to clear, so InputText is left
            // unchanged as well.
            if (Inputs == null)
            {
                return;
            }
            foreach (var input in Inputs)
            {
                input.ClearAll();
            }
            // After clearing, entry starts again at the first group.
            CurrentInputIdx = 0;
            InputText = Text;
        }

        public void SetHighlight(bool value)
        {
            if (Inputs != null)
            {
                foreach (var input in Inputs)
                {
                    input.SetHighlight(value);
                }
            }
        }

        public int? MaxChars { get; set; }

        public string Text
        {
            get
            {
                if (Inputs != null)
                {
                    // Reading Text also brings InputText up to date, so reading this property can
                    // raise InputText change notifications.
                    var val = Inputs.Select(o => o.Text).AggregatedStringWithSeparator(TextSeparator);
                    var inputText = InputText;
                    if (val != inputText)
                    {
                        InputText = val;
                    }
                    return val ?? string.Empty;
                }
                // Null rather than empty tells callers that no groups exist yet.
                return null;
            }
            set
            {
                // Clears first, so a null value, or a DigitCount of zero or less, leaves every
                // group empty.
                ClearAll();
                if (value == null || DigitCount <= 0)
                {
                    return;
                }
                var strings = new List<string>(InputCount);
                // Each pass takes up to DigitCount characters from the front of the value and
                // removes exactly what was taken.
                while (!string.IsNullOrEmpty(value))
                {
                    var str = value.SafeSubstring(0, DigitCount);
                    value = value.Substring(str.Length);
                    strings.Add(str);
                }
                if (Inputs == null)
                {
                    return;
                }
                // Pieces beyond the number of groups are dropped: with two groups and pieces
                // "123", "456" and "7", only the first two are set and the index ends at 1.
                var count = Math.Min(InputCount, strings.Count);
                for (var i = 0; i < Math.Min(InputCount, strings.Count); i++)
                {
                    Inputs[i].Text = strings[i];
                }
                // An empty value gives no pieces, so count - 1 is -1, which the index setter
                // clamps to 0.
                CurrentInputIdx = count - 1;
            }
        }

        public string TextSeparator
        {
            get { return textSeparator; }
            set { textSeparator = value; }
        }

        public bool IsEmpty
        {
            // Depends on the mirrored InputText rather than on the children, so it is current only
            // after Text or a keystroke method has updated InputText.
            get { return string.IsNullOrEmpty(InputText); }
        }

        public bool IsComplete
        {
            get { return (bool) GetValue(IsCompleteProperty); }
            set
            {
                SetValue(IsCompleteProperty, value);
            }
        }

        private bool GetIsComplete()
        {
            var regMatch = false;
            // When a control-wide mask and some text are both present, every group must be
            // complete and the joined text must also match CompleteMask.
            if (!string.IsNullOrEmpty(CompleteMask) && !string.IsNullOrEmpty(Text))
            {
                regMatch = Regex.IsMatch(Text, CompleteMask);
                // Reading Text here also updates InputText as a side effect.
                return (Inputs?.All(o => o.IsComplete) == true) && regMatch;
            }
            // With no inputs the null-conditional result is not true, so the control reports
            // incomplete.
            return Inputs?.All(o => o.IsComplete) == true;
        }

        private void UpdateIsComplete()
        {
            IsComplete = GetIsComplete();
        }

        public KeyboardType InputType { get; set; }

        public string FirstLabelText
        {
            get { return (string) GetValue(FirstLabelTextProperty); }
            set { SetValue(FirstLabelTextProperty, value); }
        }

        public string SecondLabelText
        {
            get { return (string) GetValue(SecondLabelTextProperty); }
            set { SetValue(SecondLabelTextProperty, value); }
        }

        public string FirstInputCompleteMask
        {
            get { return (string) GetValue(FirstInputCompleteMaskProperty); }
            set { SetValue(FirstInputCompleteMaskProperty, value); }
        }

        public string SecondInputCompleteMask
        {
            get { return (string) GetValue(SecondInputCompleteMaskProperty); }
            set { SetValue(SecondInputCompleteMaskProperty, value); }
        }

        public string FirstInputProcessMask
        {
            get { return (string) GetValue(FirstInputProcessMaskProperty); }
            set { SetValue(FirstInputProcessMaskProperty, value); }
        }

        public string SecondInputProcessMask
        {
            get { return (string) GetValue(SecondInputProcessMaskProperty); }
            set { SetValue(SecondInputProcessMaskProperty, value); }
        }

        public string FirstInputDisplayPattern
        {
            get { return (string) GetValue(FirstInputDisplayPatternProperty); }
            set { SetValue(FirstInputDisplayPatternProperty, value); }
        }

        public string SecondInputDisplayPattern
        {
            get { return (string) GetValue(SecondInputDisplayPatternProperty); }
            set { SetValue(SecondInputDisplayPatternProperty, value); }
        }
        #region Overrides of BaseControl

        public override void OnPropertyUpdated(DependencyPropertyChangedEventArgs args)
        {
            
            // Changing DigitCount rewrites the control-wide masks and replaces DisplayPattern with
            // bullets. DigitCount 6 gives "^\d{6}$" for FullMask, "^\d{0,6}$" and "••••••", and
            // CompleteMask accepts the joined groups of six digits. A DisplayPattern
            // set before DigitCount is therefore overwritten.
            if (ReferenceEquals(args.Property, DigitCountProperty))
            {
                FullMask = $"^\\d{{{DigitCount}}}$";
                // The \D* between groups accepts any non-digit separator or none, so with
                // DigitCount 3 both "123-456" and "123456" match.
                CompleteMask = $"^\\d{{{DigitCount}}}(\\D*\\d{{{DigitCount}}})*$";
                ProcessMask = $"^\\d{{{0},{DigitCount}}}$";
                DisplayPattern = new string('•', DigitCount);
            }
            base.OnPropertyUpdated(args);
        }

        #endregion

        private void InputStarted(object sender, RoutedEventArgs routedEventArgs)
        {
            if (ManualInputSelectionIsEnabled)
            {
                // The routed event comes up from a child, and its original source is looked for
                // among the groups.
                var sourceInput = routedEventArgs.OriginalSource as RegexMaskedLabel;
                CurrentInput.IsActive = false;
                // A source that is not one of the groups gives -1 from IndexOf, which the index
                // setter clamps to 0.
                CurrentInputIdx = Array.IndexOf(Inputs, sourceInput);
                CurrentInput.IsActive = true;
            }
        }
        /// <summary>
        /// The explicit interface member passes straight through to FrameworkElement.Tag.
        /// </summary>
        object IBaseInput.Tag
        {
            get { return Tag; }
            set { Tag = value; }
        }

    }
}
