/*
 * A WPF date-entry control that spreads digits over the text boxes in its template's PART_Host
 * grid, DigitCount giving each box its width. OnApplyTemplate gives every box digit masks, then
 * applies any preset InputText or SetInput. Add and ClearLast work on one box; unless
 * ManualInputSelectionIsEnabled, they move on when the box is complete or back when it is empty,
 * while in manual mode a box becomes current when it raises InputStarted. IsComplete requires
 * every box complete and a parsed date within the last hundred years and not in the future.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Dispatcher.Controls.Base;
using Garvifen.BusinessObjects.Enums;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Controls.Inputs
{
    public class DateInput : BaseControl, Interfaces.UI.Interfaces.IBaseInput
    {        
        /// <summary>
        /// Fills each box's DisplayPattern, one character per digit of its width.
        /// </summary>
        public const char DefaultMaskChar = '•';

        private static readonly int[] _defaultdigitCount = new [] {2, 2, 4};
       
        /// <summary>
        /// The boxes in template order; the masks, widths and the pieces of Text are all matched to
        /// them by this index.
        /// </summary>
        private Interfaces.UI.Interfaces.ITextInput[] inputs;

        public static readonly DependencyProperty ProcessMaskProperty = DependencyProperty.Register("ProcessMask", typeof(string), typeof(DateInput), new PropertyMetadata(null, PropertyChangedCallback));
        public static readonly DependencyProperty CompleteMaskProperty = DependencyProperty.Register("CompleteMask", typeof(string), typeof(DateInput), new PropertyMetadata(null, PropertyChangedCallback));
        public static readonly DependencyProperty FullMaskProperty = DependencyProperty.Register("FullMask", typeof(string), typeof(DateInput), new PropertyMetadata(null, PropertyChangedCallback));
        public static readonly DependencyProperty DisplayPatternProperty = DependencyProperty.Register("DisplayPattern", typeof(string), typeof(DateInput), new PropertyMetadata(null, PropertyChangedCallback));
        public static readonly DependencyProperty DigitCountProperty = DependencyProperty.Register("DigitCount", typeof(int[]), typeof(DateInput), new PropertyMetadata(_defaultdigitCount, PropertyChangedCallback));
        public static readonly DependencyProperty InputTextProperty = DependencyProperty.Register("InputText", typeof(string), typeof(DateInput), new PropertyMetadata(null, PropertyChangedCallback));
        public static readonly DependencyProperty ManualInputSelectionIsEnabledProperty = DependencyProperty.Register("ManualInputSelectionIsEnabled",
           typeof(bool), typeof(DateInput), new PropertyMetadata(false, PropertyChangedCallback));
        
        
        public static readonly DependencyProperty IsNewWordProperty = DependencyProperty.Register("IsNewWord",
        typeof(bool), typeof(DateInput), new PropertyMetadata(false, PropertyChangedCallback));

        public static readonly DependencyProperty CueTextFirstInputProperty = DependencyProperty.Register("CueTextFirstInput",
          typeof(string), typeof(DateInput), new PropertyMetadata(null, PropertyChangedCallback));

        public static readonly DependencyProperty CueTextSecondInputProperty = DependencyProperty.Register("CueTextSecondInput",
          typeof(string), typeof(DateInput), new PropertyMetadata(null, PropertyChangedCallback));

        public static readonly DependencyProperty CueTextThirdInputProperty = DependencyProperty.Register("CueTextThirdInput",
          typeof(string), typeof(DateInput), new PropertyMetadata(null, PropertyChangedCallback));

        public static readonly DependencyProperty HasErrorProperty = DependencyProperty.Register("HasError",
         typeof(bool), typeof(DateInput), new PropertyMetadata(false, PropertyChangedCallback));

        public int? MaxChars { get; set; }

        public static readonly DependencyProperty IsCompleteProperty =
            DependencyProperty.Register("IsComplete", typeof(bool),
            typeof(DateInput), new PropertyMetadata(false, PropertyChangedCallback));

        public static readonly DependencyProperty InputTypeProperty = DependencyProperty.Register("InputType", typeof(KeyboardType),
            typeof(DateInput), new PropertyMetadata(KeyboardType.None, PropertyChangedCallback));

        /// <summary>
        /// Index of the box that receives Add and ClearLast; the CurrentInputIdx setter keeps it in
        /// range.
        /// </summary>
        private int currentInputIdx;

        static DateInput()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DateInput), new FrameworkPropertyMetadata(typeof(DateInput)));
        }

        public DateInput()
        {
            // InputStarted is handled only while the control is loaded. The Unloaded handler
            // removes it with an equal delegate to the same method.
            this.Loaded += new RoutedEventHandler(DateOfBirthInputLoaded);
            this.Unloaded += new RoutedEventHandler(DateOfBirthInputUnloaded);
        }

        private void DateOfBirthInputUnloaded(object sender, RoutedEventArgs e)
        {
          
            this.RemoveHandler(BaseLabel.InputStartedEvent, new RoutedEventHandler(InputStarted));            
        }

        private void DateOfBirthInputLoaded(object sender, RoutedEventArgs e)
        {
           
            this.AddHandler(BaseLabel.InputStartedEvent, new RoutedEventHandler(InputStarted));
        }

        public string ProcessMask
        {
            get { return (string)GetValue(ProcessMaskProperty); }
            set { this.SetValue(ProcessMaskProperty, value); }
        }
        public string CompleteMask
        {
            get { return (string)GetValue(CompleteMaskProperty); }
            set { this.SetValue(CompleteMaskProperty, value); }
        }

        public string FullMask
        {
            get { return (string)GetValue(FullMaskProperty); }
            set { this.SetValue(FullMaskProperty, value); }
        }

        public string DisplayPattern
        {
            get { return (string)GetValue(DisplayPatternProperty); }
            set { this.SetValue(DisplayPatternProperty, value); }
        }

        public int[] DigitCount
        {
            get { return (int[])GetValue(DigitCountProperty); }
            set { this.SetValue(DigitCountProperty, value); }
        }

        public string InputText
        {
            get { return (string)GetValue(InputTextProperty); }
            set { this.SetValue(InputTextProperty, value); }
        }

        public bool ManualInputSelectionIsEnabled
        {
            get { return (bool)this.GetValue(ManualInputSelectionIsEnabledProperty); }
            set { this.SetValue(ManualInputSelectionIsEnabledProperty, value); }
        }       

        public bool IsNewWord
        {
            get { return (bool)this.GetValue(IsNewWordProperty); }
            set { this.SetValue(IsNewWordProperty, value); }
        }

        public string CueTextFirstInput
        {
            get { return (string)GetValue(CueTextFirstInputProperty); }
            set { this.SetValue(CueTextFirstInputProperty, value); }
        }

        public string CueTextSecondInput
        {
            get { return (string)GetValue(CueTextSecondInputProperty); }
            set { this.SetValue(CueTextSecondInputProperty, value); }
        }

        public string CueTextThirdInput
        {
            get { return (string)GetValue(CueTextThirdInputProperty); }
            set { this.SetValue(CueTextThirdInputProperty, value); }
        }

        public bool HasError
        {
            get { return (bool)this.GetValue(HasErrorProperty); }
            set { this.SetValue(HasErrorProperty, value); }
        }

        /// <summary>
        /// Setting the boxes subscribes to each box's PropertyChanged and makes the first box
        /// current.
        /// </summary>
        private Interfaces.UI.Interfaces.ITextInput[] Inputs
        {
            get => inputs; set
            {
                inputs = value;
                foreach (var input in inputs)
                {
                    input.PropertyChanged += TextInputPropertyChanged;
                }
                CurrentInputIdx = 0;
            }
        }

        private int InputCount { get { return Inputs?.Length ?? 0; } }

        private int CurrentInputIdx
        {
            get
            {
                return currentInputIdx;
            }
            set
            {
                // Clamps into the boxes: with 3 boxes, 5 becomes 2 and -1 becomes 0. With no boxes
                // the result is 0.
                currentInputIdx = Math.Max(Math.Min(value, InputCount - 1), 0);
            }
        }

        /// <summary>
        /// Null when there are no boxes yet.
        /// </summary>
        private Interfaces.UI.Interfaces.ITextInput CurrentInput => Inputs?.ElementAtOrDefault(CurrentInputIdx);

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
          
            // The boxes are the ITextInput children of PART_Host, taken in child order.
            if (this.Template.FindName("PART_Host", this) is Grid host)
            {
                Inputs = host.Children.OfType<Interfaces.UI.Interfaces.ITextInput>().ToArray();
            }

            // DigitCount needs an entry for every box. For width 4, a box gets CompleteMask and
            // FullMask "^\d{4}$" (exactly four digits), ProcessMask "^\d{0,4}$" (up to four while
            // typing) and DisplayPattern "••••".
            for (int i = 0; i < this.Inputs.Length; i++)
            {
                Inputs[i].CompleteMask = Inputs[i].FullMask = $"^\\d{{{DigitCount[i]}}}$";
                Inputs[i].ProcessMask = $"^\\d{{{0},{DigitCount[i]}}}$";
                Inputs[i].DisplayPattern = new string(DefaultMaskChar, DigitCount[i]);
            }

            // A preset InputText is pushed into the boxes through the Text setter. InputText is
            // then replaced by the text the boxes give back.
            var presetText = InputText;
            if (!string.IsNullOrEmpty(presetText) && presetText != Text)
            {
                this.Text = presetText;
                this.InputText = this.Text;
            }

            // A SetInput set before the template existed is applied now; SetValue uses it only in
            // manual selection mode.
            if (!string.IsNullOrEmpty(SetInput))
            {
                SetValue(SetInput);
            }
        }

        /// <summary>
        /// When a box's IsComplete changes, the control's IsComplete is recomputed over all boxes.
        /// When a box's IsEmpty changes, the control raises its own IsEmpty notification.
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
            }
        }

        public void Add(string value)
        {
            // In automatic mode a complete box passes the character to the next box: with widths
            // 2, 2, 4 the third digit typed lands in the second box. When the last box is complete
            // the character is dropped.
            if (CurrentInput != null && CurrentInput.IsComplete && !ManualInputSelectionIsEnabled)
            {
                if (CurrentInputIdx + 1 < InputCount)
                {
                    CurrentInputIdx += 1;
                    Add(value);
                }
            }
            else if (CurrentInput != null)
            {
                CurrentInput.Add(value);

                // In manual mode the character goes to the box chosen in InputStarted, which is
                // marked active.
                if (this.ManualInputSelectionIsEnabled && !this.CurrentInput.IsActive)
                {
                    this.CurrentInput.IsActive = true;
                }
            }
                        
            // Reading Text also writes InputText when it differs; assigning it here keeps the two
            // equal after every edit.
            this.InputText = this.Text;

            if (this.IsNewWord)
            { 
                this.IsNewWord = false;
            }

            // IsNewWord stays true only right after a space has been added.
            if(value == " ")
            {
                this.IsNewWord = true;
            }
        }

        public void ClearLast()
        {
            // In automatic mode an empty box passes the deletion back to the previous box; when
            // the first box is empty nothing is removed.
            if (CurrentInput != null && CurrentInput.IsEmpty && !ManualInputSelectionIsEnabled)
            {
                if (CurrentInputIdx > 0)
                {
                    CurrentInputIdx -= 1;
                    ClearLast();
                }
            }
            else if (CurrentInput != null)
            {
                CurrentInput.ClearLast();
            }
            this.InputText = this.Text;
            
            // IsNewWord is set whenever the current box is left empty.
            if(CurrentInput != null && string.IsNullOrEmpty(CurrentInput.Text))           
            { 
                this.IsNewWord = true;
            }
            // Every deletion clears the error flag; only ValidateDate sets it again.
            HasError = false;
        }

        public void ClearAll()
        {
            // Before the template is applied there are no boxes, and InputText is left unchanged.
            if (Inputs == null) return;

            foreach (var input in Inputs)
            {
                input.ClearAll();
            }
            CurrentInputIdx = 0;
            this.InputText = this.Text;
            HasError = false;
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

        public string Text
        {
            get
            {
                if (Inputs != null)
                {
                    // Builds the value from the boxes' texts and TextSeparator. As a side effect,
                    // it writes the result into InputText when the two differ. It returns an empty
                    // string for a null result, and null while there are no boxes.
                    var val = Inputs.Select(o => o.Text).AggregatedStringWithSeparator(TextSeparator);
                    var inputText = InputText;
                    if (val != inputText)
                    {
                        InputText = val;
                    }
                    return val ?? string.Empty;
                }
                return null;
            }
            set
            {
                // Setting Text always clears every box first, so a null value or an empty
                // DigitCount leaves all boxes empty.
                ClearAll();
                if (value != null && DigitCount.Any())
                {
                    var collection = new System.Collections.Generic.List<string>(InputCount);

                    // When a separator is present, the value is split on each of its characters:
                    // with "." the value "01.02.1990" gives "01", "02" and "1990".
                    if (!string.IsNullOrEmpty(TextSeparator) && value.Contains(TextSeparator))
                    {
                        var strings = value.Split(TextSeparator.ToCharArray());
                        if (strings.Length > 0)
                        {
                            collection.AddRange(strings);
                        }
                    }
                    if (!collection.Any())
                    {
                        // Without a separator the value is cut by width: "01021990" with widths 2,
                        // 2, 4 gives "01", "02", "1990". A shorter value fills only the boxes it
                        // reaches, the last of them possibly in part.
                        for (int i = 0; i < DigitCount.Length; i++)
                        {
                            var start = DigitCount.Take(i).Sum();
                            if (start >= value.Length)
                            {
                                break;
                            }
                            var val = value.Substring(start, Math.Min(DigitCount[i], value.Length - start));
                            collection.Add(val);
                        }
                    }
                  

                    if (this.Inputs != null)
                    {
                        // Pieces beyond the number of boxes are ignored, and the last box filled
                        // becomes current. With no pieces, the index -1 is clamped to 0.
                        int max = Math.Min(InputCount, collection.Count);
                        for (int i = 0; i < Math.Min(InputCount, collection.Count); i++)
                        {
                            Inputs[i].Text = collection[i];
                        }
                        
                            CurrentInputIdx = max - 1;
                        
                    }
                }
            }
        }

        /// <summary>
        /// Empty by default, so by default Text is unseparated and the Text setter cuts the value
        /// by widths. ValidateDate then inserts the culture's date separator itself.
        /// </summary>
        private string textSeparator = string.Empty;
        public string TextSeparator
        {
            get { return textSeparator; }
            set { textSeparator = value; }
        }


        private string _setInput;

        /// <summary>
        /// Applied at once only when the boxes exist; otherwise OnApplyTemplate applies it.
        /// </summary>
        public string SetInput
        {
            get => _setInput; set
            {
                _setInput = value;
                if (Inputs != null)
                {
                    this.SetValue(value);
                }
            }
        }

        /// <summary>
        /// A string overload, separate from DependencyObject.SetValue. It replaces Text only in
        /// manual selection mode and only for a non-empty value.
        /// </summary>
        private void SetValue(string value)
        {
            if (this.ManualInputSelectionIsEnabled && this.Inputs != null && !string.IsNullOrEmpty(value))
            {
                this.Text = value;
            }
            
        }

        /// <summary>
        /// Follows InputText rather than the boxes, so it is current only after InputText has been
        /// synced.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return string.IsNullOrEmpty(InputText);
            }
        }

        public bool IsComplete
        {
            get
            {
                return (bool)this.GetValue(IsCompleteProperty);
            }
            set
            {
                this.SetValue(IsCompleteProperty, value);
                
            }
        }

        object Interfaces.UI.Interfaces.IBaseInput.Tag
        {
            get => this.Tag;
            set => this.Tag = value;
        }

        /// <summary>
        /// ValidateDate, which sets HasError, runs only once every box is complete, because
        /// &amp;&amp; stops at the first false part.
        /// </summary>
        private bool GetIsComplete() => Inputs != null && Inputs.All(o => o.IsComplete) && this.ValidateDate();

        private void UpdateIsComplete()
        {
            this.IsComplete = this.GetIsComplete();
        }

        private bool ValidateDate()
        {
            var text = Text;
            // Without a separator, the boxes' texts are joined with the current culture's date
            // separator so that DateTime.TryParse, which reads the current culture, sees a date.
            // The box order must then match that culture's date order.
            var dateText = string.IsNullOrEmpty(TextSeparator) && Inputs != null
                ? string.Join(CultureInfo.CurrentCulture.DateTimeFormat.DateSeparator, Inputs.Select(o => o.Text))
                : text;
            // The date is valid when it parses, its year is no earlier than the current year minus
            // 100, and it is not after today. A date in the coming year, or 101 years back, fails.
            bool isValid = DateTime.TryParse(dateText, out var birthDate) && birthDate.Year >= DateTime.Today.Year - 100 && birthDate <= DateTime.Today;
            HasError = !isValid;
            return isValid;
        }

        public KeyboardType InputType
        {
            get { return (KeyboardType)this.GetValue(InputTypeProperty); }
            set { this.SetValue(InputTypeProperty, value); }
        }
        
        private void InputStarted(object sender, RoutedEventArgs routedEventArgs)
        {

            // In manual mode the box that raised InputStarted becomes current: the old box is
            // deactivated and the new one activated. A source that is not one of the boxes gives
            // index -1, which the setter clamps to the first box. IsNewWord is set when the chosen
            // box is empty or ends in a space.
            if (ManualInputSelectionIsEnabled )
            {
                var label = routedEventArgs.OriginalSource as RegexMaskedLabel;
               
                CurrentInput.IsActive = false;
                CurrentInputIdx = Array.IndexOf(Inputs, label);
                CurrentInput.IsActive = true;
                IsNewWord = string.IsNullOrEmpty(CurrentInput.Text) || CurrentInput.Text.EndsWith(" ");
            }
        }
    }
}
