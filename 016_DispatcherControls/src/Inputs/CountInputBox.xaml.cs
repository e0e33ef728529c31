/*
 * A WPF up/down control for a nullable whole number. Count is bounded by Min and Max and stepped
 * by StepSize through the routed Plus and Minus commands, which the constructor binds on each
 * instance. Stepping stops at the bounds, or with IsInfinite wraps from Max to Min and from Min to
 * Max. A null Count is coerced to DefaultValue when one is set, and a change of DefaultValue
 * re-runs that coercion. Each Count change is reported through a property-change notification and
 * the CountChanged event.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Dispatcher.Controls.Base;

namespace Dispatcher.Controls.Inputs
{
    public class CountInputBox : BaseControl
    {
        public static readonly DependencyProperty DisplayFormatProperty = DependencyProperty.Register("DisplayFormat", typeof(string),
            typeof(CountInputBox), new PropertyMetadata("0", PropertyChangedCallback));
      

        public static readonly DependencyProperty DefaultValueProperty = DependencyProperty.Register("DefaultValue", typeof(int?),
            typeof(CountInputBox), new PropertyMetadata(null, PropertyChangedCallback));

        /// <summary>
        /// Count binds two-way by default and passes through CountCoerceValueCallback. Values
        /// outside Min and Max are not clamped here; only the Plus and Minus commands keep Count in
        /// range.
        /// </summary>
        public static readonly DependencyProperty CountProperty = DependencyProperty.Register("Count", typeof(int?),
            typeof(CountInputBox), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, PropertyChangedCallback, CountCoerceValueCallback));        

        public static readonly DependencyProperty IsInfiniteProperty = DependencyProperty.Register("IsInfinite", typeof(bool),
            typeof(CountInputBox), new PropertyMetadata(false, PropertyChangedCallback));

        public static readonly DependencyProperty MinProperty = DependencyProperty.Register("Min", typeof(int),
            typeof(CountInputBox), new PropertyMetadata(0, PropertyChangedCallback));

        public static readonly DependencyProperty MaxProperty = DependencyProperty.Register("Max", typeof(int),
            typeof(CountInputBox), new PropertyMetadata(100, PropertyChangedCallback));

        public static readonly DependencyProperty StepSizeProperty = DependencyProperty.Register("StepSize", typeof(int),
            typeof(CountInputBox), new PropertyMetadata(1, PropertyChangedCallback));

        public event EventHandler CountChanged;        

        public static RoutedUICommand PlusCommand = new RoutedUICommand("Нажатие на кнопку +", "PlusCommand", typeof(CountInputBox));

        public static RoutedUICommand MinusCommand = new RoutedUICommand("Нажатие на кнопку -", "MinusCommand", typeof(CountInputBox));       

        static CountInputBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CountInputBox), new FrameworkPropertyMetadata(typeof(CountInputBox)));
        }

        public CountInputBox()
        {
            this.ClearBindingsWhenUnloadingAnElement = false;
           
            // The commands are static and shared, so each instance binds them to its own handlers.
            // The CanPlusCommand and CanMinusCommand handlers decide when each command can
            // execute.
            var plusCommand = new CommandBinding(PlusCommand, PlusCommandExecuted, CanPlusCommand);

            var minusCommand = new CommandBinding(MinusCommand, MinusCommandExecuted, CanMinusCommand);

            this.CommandBindings.Add(plusCommand);

            this.CommandBindings.Add(minusCommand);
        }

        #region Properties

        public string DisplayFormat
        {
            get { return (string)GetValue(DisplayFormatProperty); }

            set { SetValue(DisplayFormatProperty, value); }
        }

        /// <summary>
        /// Handles each changed property in turn. A new DefaultValue re-runs Count coercion, so a
        /// null Count picks up the new default. A Count change goes to UpdateCount. Max and Min
        /// changes raise notifications named PlusEnabled and MinusEnabled. Every case then reaches
        /// the base handler.
        /// </summary>
        public override void OnPropertyUpdated(DependencyPropertyChangedEventArgs args)
        {
            if (args.Property == DefaultValueProperty)
            {
               this.CoerceValue(CountProperty);
            }
            else if (args.Property == CountProperty)
            {
                this.UpdateCount();
            }
            else if (args.Property == MaxProperty)
            {
                this.NotifyPropertyChanged("PlusEnabled");
            }
            else if (args.Property == MinProperty)
            {
                this.NotifyPropertyChanged("MinusEnabled");
            }
            base.OnPropertyUpdated(args);
        }

        public int? DefaultValue
        {
            get { return (int?)GetValue(DefaultValueProperty); }
            set { SetValue(DefaultValueProperty, value); }
        }

        /// <summary>
        /// Replaces a null base value with DefaultValue when one is set: with DefaultValue 5,
        /// setting Count to null yields 5. A non-null value, or any value when there is no default,
        /// passes through unchanged. For an owner that is not a CountInputBox it returns null.
        /// </summary>
        private static object CountCoerceValueCallback(DependencyObject dependencyObject, object baseValue)
        {
            var countInputBox = dependencyObject as CountInputBox;
            if (countInputBox != null)
            {
                if (baseValue == null && countInputBox.DefaultValue != null)
                {
                    return countInputBox.DefaultValue;
                }
                else
                {
                    return baseValue;
                }
            }
            return null;
        }      

        public bool IsInfinite
        {
            get { return (bool)this.GetValue(IsInfiniteProperty); }
            set { this.SetValue(IsInfiniteProperty, value); }
        }

        #endregion

        #region Command_handlers

        private void PlusCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // A null Count is first set to 0, so with Min 0, Max 100 and StepSize 1 the first
            // press gives 1.
            if (Count == null) Count = 0;
            if (Count < Max)
            {
                // Steps up but never past Max: Count 98 with StepSize 5 and Max 100 gives 100.
                Count = Count + StepSize > Max ? Max : Count + StepSize;
            }
            else
                if (Count >= Max && IsInfinite)
                {
                    // Count is already at or above Max: with IsInfinite it wraps to Min, otherwise
                    // it is left unchanged.
                    Count = Min;
                }
        }

        private void CanPlusCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            // A null Count is read as 0 here without being written, so checking the command never
            // changes Count.
            var count = Count ?? 0;
            e.CanExecute = (count < Max)||IsInfinite;
        }

        private void MinusCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (Count == null) Count = 0;
            if (Count > Min)
            {
                // Steps down but never below Min: Count 3 with StepSize 5 and Min 0 gives 0 rather
                // than -2.
                Count = Count - StepSize < Min ? Min : Count - StepSize;
            }
            else
                if (Count <= Min && IsInfinite)
                {
                    // Count is at or below Min: with IsInfinite it wraps to Max, otherwise it is
                    // left unchanged.
                    Count = Max;
                } 
        }

        private void CanMinusCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            var count = Count ?? 0;
            // Enabled while Count is above Min, or at any Count when IsInfinite is set.
            e.CanExecute = (count > Min)||IsInfinite;
        }
        #endregion

        #region Dependency_properties

        public int Min
        {
            get { return (int)GetValue(MinProperty); }
            set { SetValue(MinProperty, value); }
        }
        
        public int Max
        {
            get { return (int)GetValue(MaxProperty); }
            set { SetValue(MaxProperty, value); }
        }

        public int? Count
        {
            get { return (int?)base.GetValue(CountProperty); }
            set { base.SetValue(CountProperty, value); }
        }

        public int StepSize
        {
            get { return (int)base.GetValue(StepSizeProperty); }
            set { base.SetValue(StepSizeProperty, value); }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Called from OnPropertyUpdated for each Count change. It raises the Count notification
        /// and then CountChanged with null event arguments.
        /// </summary>
        private void UpdateCount()
        {
            this.NotifyPropertyChanged("Count");
            if (CountChanged != null)
            {
                this.CountChanged(this, null);
            }
        }
        #endregion

    }
}
