/*
 * Keeps a stack of NumberDisplay children in the template's PART_Host, sized by ItemsCount, and
 * keeps three views of them in step. Combinations holds the collections of the active displays,
 * ActiveCombinations holds how many are active, and CurrentValues is shared with the selected
 * current display. Child displays report activation and clicks through bubbling routed events
 * caught in OnInitialized; the handlers pick a new current display and rewrite Combinations and
 * ActiveCombinations. Writing those properties re-enters their callbacks, so SyncCombinations and
 * SyncCombinationCount guard themselves with the isInUpdate counter. Nothing happens until
 * OnApplyTemplate finds the host; it then creates the displays, applies Combinations and picks the
 * current item.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Dispatcher.Controls.Base;

namespace Dispatcher.Controls.Lottery.NumberDisplay
{
    public partial class NumberDisplayContainer : BaseControl
    {
        /// <summary>
        /// The StackPanel named PART_Host in the template. While it is null, rendering, both syncs,
        /// info updates and current-item selection all return early.
        /// </summary>
        private StackPanel host;

        /// <summary>
        /// The selected display: its IsSelected is true and its DisplayValues is the same instance
        /// as CurrentValues.
        /// </summary>
        private NumberDisplay current;

        #region 依赖属性

        /// <summary>
        /// Registered with a null default. The callback pushes a new value into the displays, then
        /// announces the change.
        /// </summary>
        public static readonly DependencyProperty CombinationsProperty = DependencyProperty.Register("Combinations", typeof(IEnumerable<ObservableCollection<int>>), typeof(NumberDisplayContainer), new PropertyMetadata(default(ObservableCollection<int>), CombinationsPropertyChangedCallback));

        private static void CombinationsPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var control = (NumberDisplayContainer)dependencyObject;

            control.SyncCombinations();
            
            control.NotifyPropertyChanged("Combinations");
        }

        public IEnumerable<ObservableCollection<int>> Combinations
        {
            get { return (IEnumerable<ObservableCollection<int>>)GetValue(CombinationsProperty); }
            set { SetValue(CombinationsProperty, value); }
        }


        /// <summary>
        /// Number of displays in the host, default 1. A change adds or removes trailing displays,
        /// then picks the current display again because the old one may have been removed.
        /// </summary>
        public static readonly DependencyProperty ItemsCountProperty = DependencyProperty.Register("ItemsCount", typeof(int), typeof(NumberDisplayContainer), new PropertyMetadata(1, ItemsCountPropertyChangedCallback));

        private static void ItemsCountPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var control = (NumberDisplayContainer)dependencyObject;

            control.RenderInternal();

            control.SetCurrentItem();

            control.NotifyPropertyChanged("ItemsCount");
        }


        public static readonly DependencyProperty CurrentValuesProperty = DependencyProperty.Register("CurrentValues", typeof(ObservableCollection<int>), typeof(NumberDisplayContainer), new PropertyMetadata(default(ObservableCollection<int>), CurrentValuesPropertyChangedCallback));

        private static void CurrentValuesPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var control = (NumberDisplayContainer)dependencyObject;

            // Before a current display exists the value is only stored; SetCurrentItem later
            // replaces CurrentValues with the current display's collection.
            if (control.current != null)
            {
                // Sharing the instance means later edits to CurrentValues show directly in the
                // current display.
                control.current.DisplayValues = control.CurrentValues;
                control.UpdateCombinationsInfo();
            }

            control.NotifyPropertyChanged("CurrentValues");
        }

        public ObservableCollection<int> CurrentValues
        {
            get { return (ObservableCollection<int>)GetValue(CurrentValuesProperty); }
            set { SetValue(CurrentValuesProperty, value); }
        }

        public int ItemsCount
        {
            get { return (int)GetValue(ItemsCountProperty); }
            set { SetValue(ItemsCountProperty, value); }
        }

        public static readonly DependencyProperty ActiveCombinationsProperty =
            DependencyProperty.Register("ActiveCombinations", typeof(int), typeof(NumberDisplayContainer),
                new PropertyMetadata(1, ActiveCombinationsPropertyChangedCallback));

        private static void ActiveCombinationsPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var control = (NumberDisplayContainer)dependencyObject;

            control.SyncCombinationCount();

            // Picks the current display again when a single combination is active or when the
            // current display has just been deactivated. Example: three are active and the third
            // is current; setting 2 deactivates the third, so the second becomes current.
            if (control.ActiveCombinations == 1 || (control.current != null && !control.current.IsActive))
            {
                control.SetCurrentItem();
            }

            // Writes back the real count. Example: with three displays, setting 5 activates all
            // three, then this sets ActiveCombinations to 3; that callback runs again and
            // SyncCombinationCount finds the count already matches.
            control.UpdateCombinationsInfo();

            control.NotifyPropertyChanged("ActiveCombinations");
        }

        private void SyncCombinationCount()
        {
            if (host != null && !IsInUpdate)
            {
                // While the counter is 1, NumberDisplayIsActiveChanged ignores the events raised
                // by the Activate and Deactivate calls below, and nested sync calls return at
                // once.
                Interlocked.Increment(ref isInUpdate);
                try
                {
                    var target = ActiveCombinations;

                    var numberDisplays = host.Children.OfType<NumberDisplay>().ToArray();

                    // Returning here still runs the finally block, so the counter is restored.
                    if (numberDisplays.Count(o => o.IsActive) == target)
                    {
                        return;
                    }

                    for (var i = 0; i < numberDisplays.Length; i++)
                    {
                        var currentDisplay = numberDisplays[i];

                        // Activation goes by position: the first target displays become active and
                        // the rest are deactivated, whichever were active before. A display with
                        // CanDeactivate false stays active and is only emptied.
                        if (i < target)
                        {
                            currentDisplay.Activate();
                        }
                        else
                        {
                            currentDisplay.Deactivate();
                        }
                    }
                }
                finally
                {
                    Interlocked.Decrement(ref isInUpdate);
                }
            }
        }

        /// <summary>
        /// Re-entrancy counter for the two sync methods. Each of them increments it only when
        /// IsInUpdate is false, and decrements it in finally.
        /// </summary>
        int isInUpdate;
        private bool IsInUpdate
        {
            get
            {
                return isInUpdate == 1;
            }
        }

        public int ActiveCombinations
        {
            get { return (int)GetValue(ActiveCombinationsProperty); }
            set { SetValue(ActiveCombinationsProperty, value); }
        }

        #endregion

        static NumberDisplayContainer()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NumberDisplayContainer), new FrameworkPropertyMetadata(typeof(NumberDisplayContainer)));  
        }

        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);

            // Both events bubble up from the child displays, so one pair of handlers on the
            // container serves every display.
            AddHandler(NumberDisplay.IsActiveChangedEvent, new RoutedEventHandler(NumberDisplayIsActiveChanged));
            AddHandler(NumberDisplay.SelectedEvent, new RoutedEventHandler(NumberDisplaySelected));
        }

        private void NumberDisplaySelected(object sender, RoutedEventArgs routedEventArgs)
        {
            // OriginalSource is the display that raised Selected.
            var target = routedEventArgs.OriginalSource as NumberDisplay;

            if (target != null)
            {
                SetCurrentItem(target);
            }
        }

        private void NumberDisplayIsActiveChanged(object sender, RoutedEventArgs routedEventArgs)
        {
            // Activation changes made by the sync methods are ignored here. Any other change makes
            // the last active display current and republishes Combinations and ActiveCombinations.
            if (!IsInUpdate)
            {
                SetCurrentItem();

                UpdateCombinationsInfo();
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (Template == null)
            {
                return;
            }

            // If PART_Host is missing or is not a StackPanel, host stays null and the container
            // creates no displays.
            host = Template.FindName("PART_Host", this) as StackPanel;

            // Order matters: the displays must exist before Combinations can be handed to them,
            // and the current display is picked after the values are in place.
            RenderInternal();

            OnAfterRender();
        }

        private void OnAfterRender()
        {
            SyncCombinations();

            SetCurrentItem();
        }

        /// <summary>
        /// Hands Combinations set from outside to the displays in host order: display i shows
        /// combination i and is active, displays past the last combination are deactivated. The
        /// current display keeps sharing its collection with CurrentValues. Combinations written
        /// back by UpdateCombinationsInfo are the displays' own collections, so nothing changes.
        /// </summary>
        private void SyncCombinations()
        {
            if (host == null || IsInUpdate || Combinations == null)
            {
                return;
            }

            Interlocked.Increment(ref isInUpdate);
            try
            {
                var displays = host.Children.OfType<NumberDisplay>().ToArray();
                // A snapshot of the outside value; combinations beyond the number of displays are
                // ignored.
                var combinations = Combinations.ToArray();

                for (var i = 0; i < displays.Length; i++)
                {
                    if (i < combinations.Length)
                    {
                        displays[i].Activate();
                        // Assigning only a different instance avoids a DisplayValues change, with
                        // the rebuild and subscription that change causes.
                        if (!ReferenceEquals(displays[i].DisplayValues, combinations[i]))
                        {
                            displays[i].DisplayValues = combinations[i];
                        }
                    }
                    else
                    {
                        displays[i].Deactivate();
                    }
                }

                if (current != null && !ReferenceEquals(CurrentValues, current.DisplayValues))
                {
                    // This re-enters the CurrentValues callback, which hands the same instance to
                    // current and calls UpdateCombinationsInfo. The Combinations write there calls
                    // SyncCombinations again, which returns because the counter is still 1.
                    CurrentValues = current.DisplayValues;
                }
            }
            finally
            {
                Interlocked.Decrement(ref isInUpdate);
            }
        }

        private void UpdateCombinationsInfo()
        {
            if (host != null)
            {
                // The active displays in host order, including any whose DisplayValues is null.
                var activeDisplay = host.Children.OfType<NumberDisplay>().Where(o => o.IsActive).ToArray();

                var values =
                    activeDisplay.Select(o => o.DisplayValues).ToArray();

                // A new array each time, so the Combinations callback runs on every call.
                // ActiveCombinations then becomes the number of active displays, which re-enters
                // its callback only if the count differs.
                Combinations = values;
                ActiveCombinations = activeDisplay.Length;
            }
        }

        private void RenderInternal()
        {
            if (host == null)
            {
                return;
            }

            var displays = host.Children.OfType<NumberDisplay>().ToArray();

            // Shrinking removes the displays past ItemsCount from the end. Growing appends new
            // ones: i starts at the current count, so Insert at i adds at the end.
            if (displays.Length > ItemsCount)
            {
                foreach (var numberDisplay in displays.Skip(ItemsCount))
                {
                    host.Children.Remove(numberDisplay);
                }
            }
            else
            {
                for (var i = displays.Length; i < ItemsCount; i++)
                {
                    var numberDisplay = new NumberDisplay
                    {
                        Name = "Displayer" + i.ToString(),
                    };

                    // The first display is created active with CanDeactivate false, so Deactivate
                    // on it only empties its values. Later displays start inactive with a top
                    // margin of 10.
                    if (i == 0)
                    {
                        numberDisplay.IsActive = true;
                        numberDisplay.CanDeactivate = false;
                    }
                    else
                    {
                        numberDisplay.Margin = new Thickness(0, 10, 0, 0);
                    }

                    host.Children.Insert(i, numberDisplay);
                }
            }
        }

        private void SetCurrentItem(NumberDisplay item = null)
        {
            if (host == null)
            {
                return;
            }

            var preCurrent = current;
            // An explicit item wins; otherwise the last active display in host order is used, or
            // null if none is active.
            current = item ?? host.Children.OfType<NumberDisplay>().LastOrDefault(o => o.IsActive);

            if (preCurrent != null && !Equals(preCurrent, current))
            {
                preCurrent.IsSelected = false;
                // The previous current display gets a copy of CurrentValues, so it keeps its
                // numbers but no longer shares the instance that moves to the new one. Example:
                // display one is current with 5, 9; selecting display two leaves display one with
                // a new collection 5, 9, and CurrentValues becomes display two's collection.
                preCurrent.DisplayValues = CurrentValues == null ? null : (new ObservableCollection<int>(CurrentValues));
            }

            if (current != null)
            {
                // A display without values gets a new empty collection, so CurrentValues is set
                // non-null here. Setting it runs the CurrentValues callback, which also refreshes
                // Combinations.
                CurrentValues = current.DisplayValues ?? new ObservableCollection<int>();
                current.IsSelected = true;
                current.DisplayValues = CurrentValues;
            }
        }
    }
}
