using System;
using System.Collections.Generic;
using System.Linq;
using Garvifen.BusinessObjects.Enums;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using Dispatcher.Controls.Base;
using Interfaces.UI.Interfaces;
using Utilities.ExtensionHelpers;
using Utilities;

namespace Dispatcher.Controls.Inputs
{
    /// <summary>
    /// Splits one value across the ITextInput children of its template. IsComplete is true only
    /// when every child is complete.
    /// </summary>
    public class TreepleGroupedInput : BaseControl, IBaseInput
    {
        #region constants
        public const char DefaultMaskChar = '•';
        #endregion

        #region Fields
        private ITextInput[] inputs;
        /// <summary>
        /// One flag per input, marking inputs the space key has already left. OnApplyTemplate
        /// resizes it to InputCount, so its length always matches Inputs after templating.
        /// </summary>
        protected bool[] IsAutoToggledInputs = new bool[3];
        #endregion

        #region Dependency Properties

        /// <summary>
        /// Gets or sets mask for editing mode (e and E). Actually, this is a regex pattern
        /// where you can set the minimum symbol lenth or just some much symbols you want.
        /// Examples: ^\d{2,6}$ or ^. With point instead of \d pattern means any character.
        /// </summary>
        public static readonly DependencyProperty ProcessMaskProperty = DependencyProperty.Register(
            "ProcessMask", typeof(string), typeof(TreepleGroupedInput), new PropertyMetadata(null, PropertyChangedCallback));

        /// <summary>
        /// Pattern of input context when this input is complete. Use . for choosing any simbol. Example: ^\d{3}$
        /// If CompleteMask not specified FullMask property will be used  as CompleteMask
        /// </summary>
        public static readonly DependencyProperty CompleteMaskProperty = DependencyProperty.Register(
            "CompleteMask", typeof(string), typeof(TreepleGroupedInput), new PropertyMetadata(null, PropertyChangedCallback));

        /// <summary>
        /// Regular expression required in order to validate input content. Example ^\d{0, 3}$.
        /// If FullMask is not specified CompleteMask property will be used as FullMask
        /// </summary>
        public static readonly DependencyProperty FullMaskProperty = DependencyProperty.Register(
            "FullMask", typeof(string), typeof(TreepleGroupedInput), new PropertyMetadata(null, PropertyChangedCallback));

        /// <summary>
        /// Gets or sets the display pattern.
        /// </summary>
        public static readonly DependencyProperty DisplayPatternProperty = DependencyProperty.Register(
            "DisplayPattern", typeof(string), typeof(TreepleGroupedInput), new PropertyMetadata(null, PropertyChangedCallback));

        /// <summary>
        /// Count of characters. String input splits to subitems separated by space according to count of characters in this property
        /// </summary>
        public static readonly DependencyProperty DigitCountProperty = DependencyProperty.Register(
            "DigitCount", typeof(int), typeof(TreepleGroupedInput), new PropertyMetadata(default(int), PropertyChangedCallback));

        /// <summary>
        /// Minimum symbols we can enter in all inputs
        /// </summary>
        public static readonly DependencyProperty MinimumSymbolsProperty = DependencyProperty.Register(
            "MinimumSymbols", typeof(int), typeof(TreepleGroupedInput), new PropertyMetadata(-1, PropertyChangedCallback));

        /// <summary>
        /// Minimum symbols we can enter in first input
        /// </summary>
        public static readonly DependencyProperty FirstInputMinimumSymbolsProperty = DependencyProperty.Register(
            "FirstInputMinimumSymbols", typeof(int), typeof(TreepleGroupedInput), new PropertyMetadata(default(int), PropertyChangedCallback));
        /// <summary>
        /// Minimum symbols we can enter in second input
        /// </summary>
        public static readonly DependencyProperty SecondInputMinimumSymbolsProperty = DependencyProperty.Register(
            "SecondInputMinimumSymbols", typeof(int), typeof(TreepleGroupedInput), new PropertyMetadata(default(int), PropertyChangedCallback));
        /// <summary>
        /// Minimum symbols we can enter in third input
        /// </summary>
        public static readonly DependencyProperty ThirdInputMinimumSymbolsProperty = DependencyProperty.Register(
            "ThirdInputMinimumSymbols", typeof(int), typeof(TreepleGroupedInput), new PropertyMetadata(default(int), PropertyChangedCallback));

        /// <summary>
        /// Input text in Full mask pattern
        /// </summary>
        public static readonly DependencyProperty InputTextProperty = DependencyProperty.Register(
            "InputText", typeof(string), typeof(TreepleGroupedInput), new PropertyMetadata(null, PropertyChangedCallback));

        public static readonly DependencyProperty ManualInputSelectionIsEnabledProperty = DependencyProperty.Register(
            "ManualInputSelectionIsEnabled", typeof(bool), typeof(TreepleGroupedInput), new PropertyMetadata(false, PropertyChangedCallback));

        /// <summary>
        /// Tip text of first input
        /// </summary>
        public static readonly DependencyProperty CueTextFirstInputProperty = DependencyProperty.Register(
            "CueTextFirstInput", typeof(string), typeof(TreepleGroupedInput), new PropertyMetadata(null, PropertyChangedCallback));

        /// <summary>
        /// Tip text of second input
        /// </summary>
        public static readonly DependencyProperty CueTextSecondInputProperty = DependencyProperty.Register(
            "CueTextSecondInput", typeof(string), typeof(TreepleGroupedInput), new PropertyMetadata(null, PropertyChangedCallback));

        /// <summary>
        /// Tip text of third input
        /// </summary>
        public static readonly DependencyProperty CueTextThirdInputProperty = DependencyProperty.Register(
                        "CueTextThirdInput", typeof(string), typeof(TreepleGroupedInput), new PropertyMetadata(null, PropertyChangedCallback));

        public static readonly DependencyProperty FirstLabelTextProperty = DependencyProperty.Register(
            "FirstLabelText", typeof(string), typeof(TreepleGroupedInput), new PropertyMetadata(default(string), PropertyChangedCallback));

        public static readonly DependencyProperty SecondLabelTextProperty = DependencyProperty.Register(
            "SecondLabelText", typeof(string), typeof(TreepleGroupedInput), new PropertyMetadata(default(string), PropertyChangedCallback));

        public static readonly DependencyProperty ThirdLabelTextProperty = DependencyProperty.Register(
            "ThirdLabelText", typeof(string), typeof(TreepleGroupedInput), new PropertyMetadata(default(string), PropertyChangedCallback));

        public static readonly DependencyProperty IsNewWordProperty = DependencyProperty.Register(
            "IsNewWord", typeof(bool), typeof(TreepleGroupedInput), new PropertyMetadata(default(bool), PropertyChangedCallback));

        /// <summary>
        /// Whether the mask properties should applay to each input separately,or to all of them
        /// </summary>
        public static readonly DependencyProperty ApplayPatternsToAllInputsProperty = DependencyProperty.Register(
           "ApplayPatternsToAllInputs", typeof(bool), typeof(TreepleGroupedInput), new PropertyMetadata(default(bool), PropertyChangedCallback));

        public static readonly DependencyProperty FirstInputCompleteMaskProperty = DependencyProperty.Register(
            "FirstInputCompleteMask", typeof(string), typeof(TreepleGroupedInput), new PropertyMetadata(null, PropertyChangedCallback));
        public static readonly DependencyProperty SecondInputCompleteMaskProperty = DependencyProperty.Register(
            "SecondInputCompleteMask", typeof(string), typeof(TreepleGroupedInput), new PropertyMetadata(null, PropertyChangedCallback));
        public static readonly DependencyProperty ThirdInputCompleteMaskProperty = DependencyProperty.Register(
            "ThirdInputCompleteMask", typeof(string), typeof(TreepleGroupedInput), new PropertyMetadata(null, PropertyChangedCallback));

        public static readonly DependencyProperty FirstInputDisplayPatternProperty = DependencyProperty.Register(
            "FirstInputDisplayPattern", typeof(string), typeof(TreepleGroupedInput), new PropertyMetadata(null, PropertyChangedCallback));
        public static readonly DependencyProperty SecondInputDisplayPatternProperty = DependencyProperty.Register(
            "SecondInputDisplayPattern", typeof(string), typeof(TreepleGroupedInput), new PropertyMetadata(null, PropertyChangedCallback));
        public static readonly DependencyProperty ThirdInputDisplayPatternProperty = DependencyProperty.Register(
            "ThirdInputDisplayPattern", typeof(string), typeof(TreepleGroupedInput), new PropertyMetadata(null, PropertyChangedCallback));

        public static readonly DependencyProperty FirstInputProcessMaskProperty = DependencyProperty.Register(
            "FirstInputProcessMask", typeof(string), typeof(TreepleGroupedInput), new PropertyMetadata(null, PropertyChangedCallback));
        public static readonly DependencyProperty SecondInputProcessMaskProperty = DependencyProperty.Register(
            "SecondInputProcessMask", typeof(string), typeof(TreepleGroupedInput), new PropertyMetadata(null, PropertyChangedCallback));
        public static readonly DependencyProperty ThirdInputProcessMaskProperty = DependencyProperty.Register(
            "ThirdInputProcessMask", typeof(string), typeof(TreepleGroupedInput), new PropertyMetadata(null, PropertyChangedCallback));

        public static readonly DependencyProperty ToggleInputOnSpaceProperty = DependencyProperty.Register("ToggleInputOnSpace", typeof(bool), typeof(TreepleGroupedInput), new PropertyMetadata(default(bool), PropertyChangedCallback));

        private int currentInputIdx;

        private string _setInput;

        /// <summary>
        /// A fresh array is built on each read. Index i corresponds to Inputs[i], and only three
        /// entries exist.
        /// </summary>
        private string[] InputProcessMasks
        {
            get { return new[] { FirstInputProcessMask, SecondInputProcessMask, ThirdInputProcessMask }; }
        }

        private string[] InputCompleteMasks
        {
            get { return new[] { FirstInputCompleteMask, SecondInputCompleteMask, ThirdInputCompleteMask }; }
        }

        private string[] InputDisplayPatterns
        {
            get { return new[] { FirstInputDisplayPattern, SecondInputDisplayPattern, ThirdInputDisplayPattern }; }
        }

        #endregion

        static TreepleGroupedInput()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TreepleGroupedInput), new FrameworkPropertyMetadata(typeof(TreepleGroupedInput)));
        }

        public TreepleGroupedInput()
        {
            // The handler is added on Loaded and removed on Unloaded, so an unload/reload cycle
            // never registers it twice.
            Loaded += TreepleGroupedInputLoaded;
            Unloaded += TreepleGroupedInputUnloaded;
        }

        private void TreepleGroupedInputUnloaded(object sender, RoutedEventArgs e)
        {
            RemoveHandler(BaseLabel.InputStartedEvent, new RoutedEventHandler(InputStarted));
        }

        private void TreepleGroupedInputLoaded(object sender, RoutedEventArgs e)
        {
            AddHandler(BaseLabel.InputStartedEvent, new RoutedEventHandler(InputStarted));
        }

        #region Properties and DP

        public string ProcessMask
        {
            get { return (string)GetValue(ProcessMaskProperty); }
            set { SetValue(ProcessMaskProperty, value); }
        }

        /// <summary>
        /// Gets or sets fill mask.
        /// </summary>
        public string CompleteMask
        {
            get { return (string)GetValue(CompleteMaskProperty); }
            set { SetValue(CompleteMaskProperty, value); }
        }

        /// <summary>
        /// Gets or sets full mask. In this mask all symbols could be in "user-movable" condition.
        /// If FullMask property is undefined, CompleteMask property will be used as FullMask property.
        /// </summary>
        public string FullMask
        {
            get { return (string)GetValue(FullMaskProperty); }
            set { SetValue(FullMaskProperty, value); }
        }

        /// <summary>
        /// Gets or sets the display pattern. It contains the hiding characters
        /// </summary>
        public string DisplayPattern
        {
            get { return (string)GetValue(DisplayPatternProperty); }
            set { SetValue(DisplayPatternProperty, value); }
        }

        /// <summary>
        /// Gets or sets the count of symbol  for editing in input.
        /// </summary>
        public int DigitCount
        {
            get { return (int)GetValue(DigitCountProperty); }
            set { SetValue(DigitCountProperty, value); }
        }

        /// <summary>
        /// Gets or sets the minimum symbols we can enter in all inputs
        /// </summary>
        public int MinimumSymbols
        {
            get { return (int)GetValue(MinimumSymbolsProperty); }
            set { SetValue(MinimumSymbolsProperty, value); }
        }

        /// <summary>
        /// Gets or sets the minimum symbols we can enter in first input
        /// </summary>
        public int FirstInputMinimumSymbols
        {
            get { return (int)GetValue(FirstInputMinimumSymbolsProperty); }
            set { SetValue(FirstInputMinimumSymbolsProperty, value); }
        }

        /// <summary>
        /// Gets or sets the minimum symbols we can enter in second input
        /// </summary>
        public int SecondInputMinimumSymbols
        {
            get { return (int)GetValue(SecondInputMinimumSymbolsProperty); }
            set { SetValue(SecondInputMinimumSymbolsProperty, value); }
        }

        /// <summary>
        /// Gets or sets the minimum symbols we can enter in third input
        /// </summary>
        public int ThirdInputMinimumSymbols
        {
            get { return (int)GetValue(ThirdInputMinimumSymbolsProperty); }
            set { SetValue(ThirdInputMinimumSymbolsProperty, value); }
        }

        private int[] InputsMinimumSymbols
        {
            get { return new[] { FirstInputMinimumSymbols, SecondInputMinimumSymbols, ThirdInputMinimumSymbols }; }
        }

        /// <summary>
        /// Gets or sets input text
        /// </summary>
        public string InputText
        {
            get { return (string)GetValue(InputTextProperty); }
            set { SetValue(InputTextProperty, value); }
        }

        public bool ManualInputSelectionIsEnabled
        {
            get { return (bool)GetValue(ManualInputSelectionIsEnabledProperty); }
            set { SetValue(ManualInputSelectionIsEnabledProperty, value); }
        }

        /// <summary>
        /// Gets or sets the cue text for the first input
        /// </summary>
        public string CueTextFirstInput
        {
            get { return (string)GetValue(CueTextFirstInputProperty); }
            set { SetValue(CueTextFirstInputProperty, value); }
        }

        /// <summary>
        /// Gets or sets the cue text for the second input
        /// </summary>
        public string CueTextSecondInput
        {
            get { return (string)GetValue(CueTextSecondInputProperty); }
            set { SetValue(CueTextSecondInputProperty, value); }
        }

        /// <summary>
        /// Gets or sets the cue text for the third input
        /// </summary>
        public string CueTextThirdInput
        {
            get { return (string)GetValue(CueTextThirdInputProperty); }
            set { SetValue(CueTextThirdInputProperty, value); }
        }

        public string FirstLabelText
        {
            get { return (string)GetValue(FirstLabelTextProperty); }
            set { SetValue(FirstLabelTextProperty, value); }
        }

        public string SecondLabelText
        {
            get { return (string)GetValue(SecondLabelTextProperty); }
            set { SetValue(SecondLabelTextProperty, value); }
        }

        public string ThirdLabelText
        {
            get { return (string)GetValue(ThirdLabelTextProperty); }
            set { SetValue(ThirdLabelTextProperty, value); }
        }

        public bool IsNewWord
        {
            get { return (bool)GetValue(IsNewWordProperty); }
            set { SetValue(IsNewWordProperty, value); }
        }

        public bool ApplayPatternsToAllInputs
        {
            get { return (bool)GetValue(ApplayPatternsToAllInputsProperty); }
            set { SetValue(ApplayPatternsToAllInputsProperty, value); }
        }

        /// <summary>
        /// Gets or sets the fill mask.
        /// </summary>
        public string FirstInputCompleteMask
        {
            get { return (string)GetValue(FirstInputCompleteMaskProperty); }
            set { SetValue(FirstInputCompleteMaskProperty, value); }
        }

        /// <summary>
        /// Gets or sets the fill mask.
        /// </summary>
        public string SecondInputCompleteMask
        {
            get { return (string)GetValue(SecondInputCompleteMaskProperty); }
            set { SetValue(SecondInputCompleteMaskProperty, value); }
        }

        /// <summary>
        /// Gets or sets the fill mask.
        /// </summary>
        public string ThirdInputCompleteMask
        {
            get { return (string)GetValue(ThirdInputCompleteMaskProperty); }
            set { SetValue(ThirdInputCompleteMaskProperty, value); }
        }

        /// <summary>
        /// Gets or sets processing RegEx mask.
        /// If FullMask is not defined as fill mask mask will be used.
        /// If only the process mask is specified also it will be used as fill mask.
        /// </summary>
        public string FirstInputProcessMask
        {
            get { return (string)GetValue(FirstInputProcessMaskProperty); }
            set { SetValue(FirstInputProcessMaskProperty, value); }
        }
        /// <summary>
        /// Gets or sets processing RegEx mask.
        /// If FullMask is not defined as fill mask mask will be used.
        /// If only the process mask is specified also it will be used as fill mask.
        /// </summary>
        public string SecondInputProcessMask
        {
            get { return (string)GetValue(SecondInputProcessMaskProperty); }
            set { SetValue(SecondInputProcessMaskProperty, value); }
        }

        /// <summary>
        /// Gets or sets processing RegEx mask.
        /// If FullMask is not defined as fill mask mask will be used.
        /// If only the process mask is specified also it will be used as fill mask.
        /// </summary>
        public string ThirdInputProcessMask
        {
            get { return (string)GetValue(ThirdInputProcessMaskProperty); }
            set { SetValue(ThirdInputProcessMaskProperty, value); }
        }

        /// <summary>
        /// Gets or sets the display pattern for first input. It contains the hiding characters
        /// </summary>
        public string FirstInputDisplayPattern
        {
            get { return (string)GetValue(FirstInputDisplayPatternProperty); }
            set { SetValue(FirstInputDisplayPatternProperty, value); }
        }

        /// <summary>
        /// Gets or sets the display pattern for second input. It contains the hiding characters
        /// </summary>
        public string SecondInputDisplayPattern
        {
            get { return (string)GetValue(SecondInputDisplayPatternProperty); }
            set { SetValue(SecondInputDisplayPatternProperty, value); }
        }

        /// <summary>
        /// Gets or sets the display pattern for third input. It contains the hiding characters
        /// </summary>
        public string ThirdInputDisplayPattern
        {
            get { return (string)GetValue(ThirdInputDisplayPatternProperty); }
            set { SetValue(ThirdInputDisplayPatternProperty, value); }
        }

        /// <summary>
        /// Determines whether the next input will start when you pressing space or not
        /// </summary>
        public bool ToggleInputOnSpace
        {
            get { return (bool)GetValue(ToggleInputOnSpaceProperty); }
            set { SetValue(ToggleInputOnSpaceProperty, value); }
        }
        /// <summary>
        /// Assigning Inputs subscribes to each input's PropertyChanged and resets the current index
        /// to 0, which also moves the highlight.
        /// </summary>
        private ITextInput[] Inputs
        {
            get { return inputs; }
            set
            {
                inputs = value;
                // track input properties
                foreach (var input in inputs)
                {
                    input.PropertyChanged += TextInputPropertyChanged;
                }

                // Set after the array, because the clamp reads InputCount.
                CurrentInputIdx = 0;
            }
        }

        private int InputCount
        {
            get { return Inputs?.Length ?? 0; }
        }

        private int CurrentInputIdx
        {
            get { return currentInputIdx; }
            set
            {
                // Clamps into [0, InputCount - 1]. For example, with 3 inputs 5 becomes 2 and -1
                // becomes 0. With no inputs the result is 0.
                currentInputIdx = Math.Max(Math.Min(value, InputCount - 1), 0);
                SetIsHighlighted();
            }
        }

        private void SetIsHighlighted()
        {
            // Every input must derive from BaseLabel because of this cast. Clearing all before
            // marking the current one leaves exactly one input highlighted.
            Inputs.Foreach(delegate (ITextInput input)
            {
                ((BaseLabel)input).IsHighlighted = false;
            });

            ((BaseLabel)CurrentInput).IsHighlighted = true;
        }

        private ITextInput CurrentInput
        {
            get { return Inputs?.ElementAtOrDefault(CurrentInputIdx); }
        }
        #endregion

        #region Overrides

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The template must provide a Grid named PART_Host. Its ITextInput children, in child
            // order, become the inputs and fix their indexes for the First/Second/Third
            // properties.
            var host = Template.FindName("PART_Host", this) as Grid;
            if (host != null) Inputs = host.Children.OfType<ITextInput>().ToArray();
            IsAutoToggledInputs = new bool[InputCount];

            if (ApplayPatternsToAllInputs)
            {
                for (int i = 0; i < Inputs.Length; i++)
                {
                    Inputs[i].DisplayPattern = DisplayPattern;
                    Inputs[i].CompleteMask = CompleteMask;
                    Inputs[i].ProcessMask = ProcessMask;
                    // A null control-level FullMask keeps each input's own FullMask.
                    Inputs[i].FullMask = FullMask ?? Inputs[i].FullMask;
                }
            }
            else
            {
                // Without a DisplayPattern only masks are built and the inputs' display patterns
                // stay as they are. The early return below also leaves IsNewWord unchanged.
                if (string.IsNullOrEmpty(DisplayPattern))
                {
                    for (int i = 0; i < Inputs.Length; i++)
                    {
                        // Setting the same values that they used to have in regular TextInput Control
                        int min = InputsMinimumSymbols.GetIndexValue(i, default(int)).ForceDefaultIfDefault(MinimumSymbols);
                        // The doubled braces are literal regex braces. With a keypad, min 2 and
                        // DigitCount 4 this gives "^\d{2,4}$". min -1 gives "^\d{4}$", an exact
                        // count, and without a keypad "." replaces \d.
                        string defaultPattern = string.Format("^{0}{{{1}{2}}}$",
                        InputType != Garvifen.BusinessObjects.Enums.KeyboardType.No_Keypad ? @"\d" : ".", min != -1 ? min + "," : string.Empty,
                        DigitCount);
                        // CompleteMask and FullMask receive the same pattern, and a per-input
                        // complete mask takes precedence over the derived one.
                        Inputs[i].CompleteMask = Inputs[i].FullMask = InputCompleteMasks.GetIndexValue(i, null).ForceDefaultIfNullOrEmpty(defaultPattern);
                        // The process mask accepts any length from 0 up to DigitCount, so partial
                        // entry stays valid while typing. For example, "^\d{0,4}$".
                        Inputs[i].ProcessMask =
                        InputProcessMasks.GetIndexValue(i, null).ForceDefaultIfNullOrEmpty(string.Format("^{0}{{{1},{2}}}$",
                        InputType != Garvifen.BusinessObjects.Enums.KeyboardType.No_Keypad ? @"\d" : ".", 0,
                       DigitCount));
                    }

                    var presetText = InputText;
                    if ((!string.IsNullOrEmpty(presetText)) && presetText != Text) { Text = presetText; InputText = Text; }

                    // SetInput assigned before the template existed was only stored, so it is
                    // applied here once the inputs exist.
                    if (!string.IsNullOrEmpty(SetInput))
                    {
                        // This string overload resolves to the private SetValue below, not
                        // DependencyObject.SetValue.
                        SetValue(SetInput);
                    }
                    return;
                }
                // Whatever mask character MaskHelpers.GetPatternChar reports is replaced with
                // DefaultMaskChar before the pattern is split per input.
                DisplayPattern = DisplayPattern?.Replace(MaskHelpers.GetPatternChar(DisplayPattern, DefaultMaskChar), DefaultMaskChar);
                var defaultDisplayPatterns = Split(DisplayPattern, DigitCount);
                for (int i = 0; i < Inputs.Length; i++)
                {
                    int min = InputsMinimumSymbols.GetIndexValue(i, default(int)).ForceDefaultIfDefault(MinimumSymbols);
                    // A single chunk is shared by every input; otherwise input i takes chunk i. So
                    // the split must yield exactly one chunk or at least InputCount chunks. For
                    // example, DisplayPattern "••••" with DigitCount 4 gives all inputs "••••".
                    // Without a keypad the default display pattern is empty.
                    string displayPattern = InputType != Garvifen.BusinessObjects.Enums.KeyboardType.No_Keypad ? defaultDisplayPatterns[defaultDisplayPatterns.Length == 1 ? 0 : i] : string.Empty;
                    Inputs[i].DisplayPattern = InputDisplayPatterns.GetIndexValue(i, null).ForceDefaultIfNullOrEmpty(displayPattern);
                    Inputs[i].CompleteMask = Inputs[i].FullMask =
                        InputCompleteMasks.GetIndexValue(i, null).ForceDefaultIfNullOrEmpty(
                        InputCompleteMasks.GetIndexValue(i, null).ForceDefaultIfNullOrEmpty(string.Format("^{0}{{{1}{2}}}$",
                        InputType != Garvifen.BusinessObjects.Enums.KeyboardType.No_Keypad ? @"\d" : ".", min != -1 ? min + "," : string.Empty,
                        DigitCount)));

                    Inputs[i].ProcessMask =
                        InputProcessMasks.GetIndexValue(i, null).ForceDefaultIfNullOrEmpty(string.Format("^{0}{{{1},{2}}}$",
                        InputType != Garvifen.BusinessObjects.Enums.KeyboardType.No_Keypad ? @"\d" : ".", 0,
                        DigitCount));
                }
            }

            var presetInputText = InputText;
            if ((!string.IsNullOrEmpty(presetInputText)) && presetInputText != Text) { Text = presetInputText; InputText = Text; }

            if (!string.IsNullOrEmpty(SetInput))
            {
                SetValue(SetInput);
            }
            IsNewWord = true;
        }

        /// <summary>
        /// chunkSize must be positive, because zero throws DivideByZeroException. A trailing
        /// remainder shorter than chunkSize is dropped. For example, "••••••" with 4 gives
        /// ["••••"], and a string shorter than chunkSize gives an empty array.
        /// </summary>
        private static string[] Split(string str, int chunkSize)
        {
            return Enumerable.Range(0, str.Length / chunkSize).Select(i => str.Substring(i * chunkSize, chunkSize)).ToArray();
        }

        /// <summary>
        /// Child completion is recomputed into this control's IsComplete, and child emptiness is
        /// re-raised as this control's IsEmpty notification.
        /// </summary>
        private void TextInputPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "IsComplete": UpdateIsComplete(); break;
                case "IsEmpty": NotifyPropertyChanged("IsEmpty"); break;
            }
        }
        #endregion

        #region Ititerface Methods
        public void Add(string value)
        {
            // The space key only jumps fields while the current input is not yet flagged in
            // IsAutoToggledInputs. Once flagged, a later space falls through to the normal path
            // below and can be typed as text.
            if (ToggleInputOnSpace && value == " " && !(IsAutoToggledInputs[CurrentInputIdx]))
            {
                // A space on an incomplete input or on the last input is consumed without effect
                // because of the return below.
                if (CurrentInput.IsComplete && CurrentInputIdx + 1 < InputCount)
                {
                    (CurrentInput as RegexMaskedLabel)?.ResetHasError();
                    IsAutoToggledInputs[CurrentInputIdx] = true;
                    CurrentInput.IsActive = false;
                    CurrentInputIdx++;
                    CurrentInput.IsActive = true;
                    IsNewWord = string.IsNullOrEmpty(CurrentInput.Text) || CurrentInput.Text.EndsWith(" ");
                    // The last input is flagged on arrival, so a space there goes through the
                    // normal path instead of being swallowed.
                    if (CurrentInputIdx == InputCount - 1)
                    {
                        IsAutoToggledInputs[CurrentInputIdx] = true;
                    }
                }
                return;
            }

            // Moving to next input if current input is complete,and it didnt started.
            // If the current input on started the user can finish the adding,but can't go to another input
            if ((CurrentInput?.IsComplete ?? false) && !ManualInputSelectionIsEnabled || ((UseAutoSelect && (CurrentInput?.IsComplete ?? false))))
            {
                if (CurrentInputIdx + 1 < InputCount)
                {
                    CurrentInput.IsActive = false;
                    CurrentInputIdx++;
                    CurrentInput.IsActive = true;
                    // The recursion re-applies the same key to the next input. If that input is
                    // also complete it advances again, stopping at the last input. When the last
                    // input is complete the key is dropped.
                    Add(value);
                }
            }
            else if (CurrentInput != null)
            {
                CurrentInput.Add(value);
                // With manual selection, typing into a tapped input activates it.
                if (ManualInputSelectionIsEnabled && !CurrentInput.IsActive)
                {
                    CurrentInput.IsActive = true;
                }
            }

            // Keeps the bound InputText equal to the joined text after every key.
            InputText = Text;
            // The first character typed into a fresh word ends the new-word state, and a space
            // starts one again.
            if (IsNewWord && CurrentInput.Text.EndsWith(value)) IsNewWord = false;
            if (value == " ") IsNewWord = true;
        }

        public void ClearLast()
        {
            // Moving to previous input if current is empty and is not the first in list
            if ((CurrentInput?.IsEmpty ?? false) && !ManualInputSelectionIsEnabled || (CurrentInput?.IsEmpty ?? false) && UseAutoSelect)
            {
                if (CurrentInputIdx > 0)
                {
                    CurrentInput.IsActive = false;
                    CurrentInputIdx--;
                    CurrentInput.IsActive = true;
                    ClearLast();
                }
            }
            else if (CurrentInput != null)
            {
                CurrentInput.ClearLast();
            }

            InputText = Text;

            // An emptied current input counts as the start of a new word.
            if (string.IsNullOrEmpty(CurrentInput.Text))
            {
                IsNewWord = true;
            }
        }

        public void ClearAll()
        {
            if (Inputs == null) return;
            foreach (var input in Inputs)
            {
                input.ClearAll();
            }

            // Returns the current input and the highlight to the first input.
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
        #endregion

        #region RegexLabel Methods and Properties implementation

        public int? MaxChars
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets text input text.
        /// Text value is joined from separate input values.
        /// </summary>
        public string Text
        {
            // Reading Text overwrites InputText with the joined input texts whenever they differ.
            // Any read of Text, including inside a comparison, changes InputText.
            get
            {
                if (Inputs == null) return null;
                var displayInputText = Inputs.Select(o => o.Text).AggregatedStringWithSeparator(TextSeparator);
                var inputText = InputText;
                if (displayInputText != inputText)
                {
                    InputText = displayInputText;
                }

                return displayInputText ?? string.Empty;
            }
            // Clears every input first, so null or DigitCount <= 0 leaves the control empty. The
            // value is cut by length only, and a TextSeparator inside it is not recognised. For
            // example, DigitCount 4 with "1234567890" gives "1234", "5678", "90". With only two
            // inputs, "90" is dropped.
            set
            {
                ClearAll();
                if (value == null || DigitCount <= 0) return;
                var datas = new List<string>(InputCount);
                var val = value;
                while (!string.IsNullOrEmpty(val))
                {
                    var data = EnumerableExtensions.SafeSubstring(val, 0, DigitCount);
                    val = val.Substring(data.Length);
                    datas.Add(data);
                }
                if (Inputs == null) return;
                var min = Math.Min(InputCount, datas.Count);
                for (int i = 0; i < Math.Min(InputCount, datas.Count); i++)
                {
                    Inputs[i].Text = datas[i];
                }

                // With no chunks min is 0, and the index clamp turns -1 into 0. Otherwise the last
                // filled input becomes current.
                CurrentInputIdx = min - 1;
            }
        }

        private string textSeparator = string.Empty;
        public string TextSeparator
        {
            get { return textSeparator; }
            set
            {
                textSeparator = value;
            }
        }

        /// <summary>
        /// Stored even when no template is applied yet, and applied immediately only when the
        /// inputs exist.
        /// </summary>
        public string SetInput
        {
            get { return _setInput; }
            set
            {
                _setInput = value;
                if (Inputs != null)
                {
                    SetValue(value);
                }
            }
        }

        /// <summary>
        /// Runs only when manual selection is on and TextSeparator is non-empty; otherwise the
        /// value is ignored. The value is split on TextSeparator, and a part moves on to the next
        /// input only once it makes the current input complete. An incomplete part is written again
        /// into the next input. For example, with separator "|" and inputs that complete at three
        /// digits, "123|456" fills the first two inputs and selects the second. Inputs past the
        /// last part keep their text.
        /// </summary>
        private void SetValue(string value)
        {
            if (ManualInputSelectionIsEnabled && Inputs != null && !string.IsNullOrEmpty(value) && !string.IsNullOrEmpty(TextSeparator))
            {
                var str = value.Split(new[] { TextSeparator }, StringSplitOptions.None);
                var count = 0;
                foreach (var input in Inputs)
                {
                    if (count > str.Length - 1) break;
                    input.Text = str[count];
                    if (input.IsComplete) count++;
                }
                CurrentInputIdx = count - 1;
                CurrentInput.IsActive = true;
            }
        }

        /// <summary>
        /// Follows InputText, not the children, so it is only current while InputText is kept in
        /// sync.
        /// </summary>
        public bool IsEmpty
        {
            get { return string.IsNullOrEmpty(InputText); }
        }

        public bool IsComplete
        {
            get { return (bool)GetValue(IsCompleteProperty); }
            set { SetValue(IsCompleteProperty, value); }
        }

        public bool UseAutoSelect
        {
            get { return (bool)GetValue(UseAutoSelectProperty); }
            set { SetValue(UseAutoSelectProperty, value); }
        }

        /// <summary>
        /// The null check matters: All over an empty array would return true, but with no inputs
        /// the control reports incomplete.
        /// </summary>
        private bool GetIsComplete()
        {
            if (Inputs != null)
            {
                return Inputs.All(o => o.IsComplete);
            }
            else
            {
                return false;
            }
        }

        private void UpdateIsComplete()
        {
            IsComplete = GetIsComplete();
        }

        #endregion

        #region Static DP

        public static readonly DependencyProperty IsCompleteProperty =
          DependencyProperty.Register("IsComplete", typeof(bool), typeof(TreepleGroupedInput), new PropertyMetadata(false, PropertyChangedCallback));

        public static readonly DependencyProperty UseAutoSelectProperty =
          DependencyProperty.Register("UseAutoSelect", typeof(bool), typeof(TreepleGroupedInput), new PropertyMetadata(false, PropertyChangedCallback));

        #endregion
        public static readonly DependencyProperty InputTypeProperty = DependencyProperty.Register(
                    "InputType", typeof(KeyboardType), typeof(TreepleGroupedInput), new PropertyMetadata(default(KeyboardType), PropertyChangedCallback));

        public KeyboardType InputType
        {
            get { return (KeyboardType)GetValue(InputTypeProperty); }
            set { SetValue(InputTypeProperty, value); }
        }

        /// <summary>
        /// A DigitCount change overwrites the control-level masks and display pattern, always with
        /// \d whatever InputType is. So those properties must be set after DigitCount to survive.
        /// For example, DigitCount 4 gives "^\d{4}$", "^\d{0,4}$" and "••••".
        /// </summary>
        public override void OnPropertyUpdated(DependencyPropertyChangedEventArgs args)
        {
            if (args.Property == DigitCountProperty)
            {
                FullMask = CompleteMask = string.Format(@"^\d{{{0}}}$", DigitCount);
                ProcessMask = string.Format(@"^\d{{{0},{1}}}$", 0, DigitCount);
                DisplayPattern = new String(DefaultMaskChar, DigitCount);
            }
            base.OnPropertyUpdated(args);
        }

        #region IBaseInput Implementation
        object IBaseInput.Tag
        {
            get => Tag;
            set => Tag = value;
        }
        #endregion
        /// <summary>
        /// A tap on a label makes it the current input. The old input is deactivated before the
        /// index changes and the new one is activated after. If the source is not one of Inputs,
        /// IndexOf returns -1 and the clamp selects the first input.
        /// </summary>
        private void InputStarted(object sender, RoutedEventArgs routedEventArgs)
        {
            if (ManualInputSelectionIsEnabled)
            {
                (CurrentInput as RegexMaskedLabel)?.ResetHasError();
                var label = routedEventArgs.OriginalSource as RegexMaskedLabel;
                CurrentInput.IsActive = false;
                CurrentInputIdx = Array.IndexOf(Inputs, label);
                CurrentInput.IsActive = true;
                IsNewWord = string.IsNullOrEmpty(CurrentInput.Text) || CurrentInput.Text.EndsWith(" ");
            }
        }
    }
}
