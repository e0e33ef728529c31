/*
 * Shows one combination of integers as padded text and switches between an activator part and a
 * displayer part according to IsActive. OnPropertyUpdated drives the logic: an IsActive change
 * raises the bubbling IsActiveChanged event and swaps part visibility, and a DisplayValues change
 * subscribes to the collection and rebuilds DisplayText. A display turns active through
 * ActivateCommand or Activate, and Deactivate either drops its values or, when CanDeactivate is
 * false, only empties them. A mouse down raises a bubbling Selected event, and a cleared event
 * bubbling from a ClearAllButton inside it deactivates it. Template parts are found in
 * OnApplyTemplate, so visibility changes before that are skipped and applied there.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Dispatcher.Controls.Base;
using Dispatcher.Controls.Helpers;
using Dispatcher.Controls.Primitive;

namespace Dispatcher.Controls.Lottery.NumberDisplay
{
    public class NumberDisplay : BaseControl
    {
        #region Command

        /// <summary>
        /// Executing this command on the control or on an element inside it reaches the binding
        /// added in OnInitialized, which calls Activate.
        /// </summary>
        public static RoutedUICommand ActivateCommand = new RoutedUICommand("Activate", "ActivateCommand", typeof(NumberDisplay));

        #endregion

        #region Control Parts

        /// <summary>
        /// Template parts PART_Activator and PART_Displayer. Both are null until OnApplyTemplate
        /// finds them, and while either is null UpdateIsActive leaves visibility alone.
        /// </summary>
        private FrameworkElement activator;
        private FrameworkElement displayer;

        #endregion

        #region Attributes

        /// <summary>
        /// Text placed after each number before the trailing copy is trimmed; the default is a
        /// single space. It is read only when DisplayText is rebuilt.
        /// </summary>
        public static readonly DependencyProperty SeparatorProperty = DependencyProperty.Register("Separator", typeof(string), typeof(NumberDisplay), new PropertyMetadata(" ", BaseControl.PropertyChangedCallback));

        /// <summary>
        /// When true (the default) the numbers are shown in ascending order; the collection itself
        /// is never reordered.
        /// </summary>
        public static readonly DependencyProperty IsSortedProperty = DependencyProperty.Register("IsSorted", typeof(bool), typeof(NumberDisplay), new PropertyMetadata(true, BaseControl.PropertyChangedCallback));

        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(NumberDisplay), new PropertyMetadata(false, BaseControl.PropertyChangedCallback));

        /// <summary>
        /// No change callback: only Deactivate reads it, to choose between going inactive and just
        /// emptying the values.
        /// </summary>
        public static readonly DependencyProperty CanDeactivateProperty = DependencyProperty.Register("CanDeactivate", typeof(bool), typeof(NumberDisplay), new PropertyMetadata(true));


        /// <summary>
        /// Output of UpdateDisplayText. It starts null and becomes an empty string once a rebuild
        /// finds no values.
        /// </summary>
        public static readonly DependencyProperty DisplayTextProperty = DependencyProperty.Register("DisplayText", typeof(string), typeof(NumberDisplay), new PropertyMetadata(null, BaseControl.PropertyChangedCallback));

        #endregion


        /// <summary>
        /// Bubbles, so an ancestor such as NumberDisplayContainer hears any child display switching
        /// between active and inactive.
        /// </summary>
        public static readonly RoutedEvent IsActiveChangedEvent = EventManager.RegisterRoutedEvent(
            "IsActiveChanged",
            RoutingStrategy.Bubble,
            typeof(RoutedEventHandler),
            typeof(NumberDisplay));

        /// <summary>
        /// Bubbles from a display when it is clicked, so a container can make that display the
        /// current one.
        /// </summary>
        public static readonly RoutedEvent SelectedEvent = EventManager.RegisterRoutedEvent(
            "Selected",
            RoutingStrategy.Bubble,
            typeof(RoutedEventHandler),
            typeof(NumberDisplay));

        public static readonly DependencyProperty IsActiveProperty =
            DependencyProperty.Register("IsActive", typeof(bool), typeof(NumberDisplay),
                new PropertyMetadata(false, BaseControl.PropertyChangedCallback));

        public static readonly DependencyProperty DisplayValuesProperty =
            DependencyProperty.Register("DisplayValues", typeof(ObservableCollection<int>), typeof(NumberDisplay),
                new PropertyMetadata(null, BaseControl.PropertyChangedCallback));

        static NumberDisplay()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NumberDisplay), new FrameworkPropertyMetadata(typeof(NumberDisplay)));
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // Bound on each instance, so the nearest display at or above the command target
            // handles ActivateCommand and activates itself.
            var combinationCommandBinding = new CommandBinding(ActivateCommand, ActivateCommandExecuted);
            CommandBindings.Add(combinationCommandBinding);

            // Uses the AddHandler overload without handledEventsToo, so mouse downs already marked
            // handled by a child never arrive here.
            AddHandler(MouseDownEvent, new RoutedEventHandler(NumberDisplaySelected));

            // A ClearAllButton clear that bubbles up from inside this control deactivates it, or
            // only empties it when CanDeactivate is false.
            AddHandler(ClearAllButton.ClearedEvent, new RoutedEventHandler(ClearCombination));
        }

        private void ClearCombination(object sender, RoutedEventArgs routedEventArgs)
        {
            Deactivate();
        }

        private void NumberDisplaySelected(object sender, RoutedEventArgs routedEventArgs)
        {
            // Only a Source of type NumberDisplay raises Selected; a mouse down reported with any
            // other Source leaves selection unchanged.
            if (routedEventArgs.Source is NumberDisplay)
            {
                RaiseSelectedEvent();
            }
        }

        private void ActivateCommandExecuted(object sender, ExecutedRoutedEventArgs executedRoutedEventArgs)
        {
            Activate();
        }

        public void Activate()
        {
            IsActive = true;
        }

        public void Deactivate()
        {
            // With CanDeactivate true the display goes inactive and drops its collection, so
            // DisplayText becomes empty. Otherwise it stays active and its collection is cleared
            // in place, which also empties it for anyone else holding the same instance.
            if (CanDeactivate)
            {
                IsActive = false;
                DisplayValues = null;
            }
            else
            {
                CleanSelection();
            }
        }

        #region 依赖属性

        public string Separator
        {
            get { return (string)GetValue(SeparatorProperty); }
            set { SetValue(SeparatorProperty, value); }
        }

        public bool IsSorted
        {
            get { return (bool)GetValue(IsSortedProperty); }
            set { SetValue(IsSortedProperty, value); }
        }

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        public bool CanDeactivate
        {
            get { return (bool)GetValue(CanDeactivateProperty); }
            set { SetValue(CanDeactivateProperty, value); }
        }

        public string DisplayText
        {
            get { return (string)GetValue(DisplayTextProperty); }
            set { SetValue(DisplayTextProperty, value); }
        }

        public event RoutedEventHandler IsActiveChanged
        {
            add { AddHandler(IsActiveChangedEvent, value); }
            remove { RemoveHandler(IsActiveChangedEvent, value); }
        }

        protected RoutedEventArgs RaiseIsActiveChangedEvent()
        {
            return RaiseIsActiveChangedEvent(this);
        }

        /// <summary>
        /// Shared by the instance overload. It returns null for a null target; otherwise it returns
        /// the args passed to RoutedEventHelper.RaiseEvent, so the caller can inspect them after
        /// the handlers have run.
        /// </summary>
        internal static RoutedEventArgs RaiseIsActiveChangedEvent(DependencyObject target)
        {
            if (target == null)
            {
                return null;
            }

            var args = new RoutedEventArgs
            {
                RoutedEvent = IsActiveChangedEvent
            };

            RoutedEventHelper.RaiseEvent(target, args);

            return args;
        }

        public event RoutedEventHandler Selected
        {
            add { AddHandler(SelectedEvent, value); }
            remove { RemoveHandler(SelectedEvent, value); }
        }

        protected RoutedEventArgs RaiseSelectedEvent()
        {
            return RaiseSelectedEvent(this);
        }

        /// <summary>
        /// Same shape as RaiseIsActiveChangedEvent, but raises SelectedEvent.
        /// </summary>
        internal static RoutedEventArgs RaiseSelectedEvent(DependencyObject target)
        {
            if (target == null)
            {
                return null;
            }

            var args = new RoutedEventArgs
            {
                RoutedEvent = SelectedEvent
            };

            RoutedEventHelper.RaiseEvent(target, args);

            return args;
        }

        public override void OnPropertyUpdated(DependencyPropertyChangedEventArgs args)
        {
            if (args.Property == IsActiveProperty)
            {
                // Handlers already see the new IsActive value, because part visibility is switched
                // only after they return.
                RaiseIsActiveChangedEvent();
                UpdateIsActive();
            }
            else if (args.Property == DisplayValuesProperty)
            {
                if (DisplayValues != null)
                {
                    // Subscribing lets Add, Remove or Clear on the collection rebuild the text
                    // without a new assignment. A null collection just yields empty text.
                    DisplayValues.CollectionChanged += ObservableOnCollectionChanged;
                }
                UpdateDisplayText();
            }
            base.OnPropertyUpdated(args);
        }

        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }

        public ObservableCollection<int> DisplayValues
        {
            get { return (ObservableCollection<int>)GetValue(DisplayValuesProperty); }
            set { SetValue(DisplayValuesProperty, value); }
        }
        #endregion

        private void ObservableOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            UpdateDisplayText();
        }

        private void UpdateDisplayText()
        {
            // A null or empty collection gives an empty string, not null.
            if (DisplayValues == null || !DisplayValues.Any())
            {
                DisplayText = string.Empty;
                return;
            }

            // A null Separator is treated as empty, so the numbers run together.
            var separator = Separator ?? string.Empty;
            IEnumerable<int> numbers = DisplayValues;
            if (IsSorted)
            {
                numbers = DisplayValues.OrderBy(o => o);
            }
            // Each number is padded to at least two digits and followed by the separator. TrimEnd
            // then strips every trailing character that occurs in the separator. Example: values
            // 12, 3, 7 with a space separator sort to 3, 7, 12, build "03 07 12 " and end as "03
            // 07 12".
            DisplayText = numbers.Aggregate(string.Empty, (c, n) => c + n.ToString("00") + separator).TrimEnd(separator.ToCharArray());
        }

        private void UpdateIsActive()
        {
            if (activator == null || displayer == null)
            {
                return;
            }

            // When active, the displayer is shown and the activator is collapsed, which removes it
            // from layout; when inactive, the reverse.
            if (IsActive)
            {
                activator.Visibility = Visibility.Collapsed;
                displayer.Visibility = Visibility.Visible;
            }
            else
            {
                activator.Visibility = Visibility.Visible;
                displayer.Visibility = Visibility.Collapsed;
            }
        }

        private void CleanSelection()
        {
            // Clearing fires CollectionChanged, which rebuilds the text when the handler is
            // attached. The explicit call below also covers a null collection.
            if (DisplayValues != null)
            {
                DisplayValues.Clear();
            }

            UpdateDisplayText();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Without a template there are no parts to find.
            if (Template == null)
            {
                return;
            }

            // FindName resolves names with this control as the templated parent. The as cast
            // leaves a field null when the part is missing or is not a FrameworkElement.
            activator = Template.FindName("PART_Activator", this) as FrameworkElement;
            displayer = Template.FindName("PART_Displayer", this) as FrameworkElement;

            // Applies an IsActive value set before the template existed, since earlier updates
            // were skipped while the parts were missing.
            UpdateIsActive();
        }
    }
}
