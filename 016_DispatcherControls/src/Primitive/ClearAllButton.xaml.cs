/*
 * A UserControl that raises the bubbling Cleared routed event as soon as a mouse button goes down
 * on it, before any release.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dispatcher.Controls.Primitive
{
    public partial class ClearAllButton : UserControl
    {
        public ClearAllButton()
        {
            InitializeComponent();
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            RaiseClearedEvent();
            // Marking the press and the release handled stops them bubbling to ancestor handlers
            // that don't ask for handled events.
            e.Handled = true;
            base.OnMouseDown(e);
        }
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            e.Handled = true;
            base.OnMouseUp(e);
        }

        public static readonly RoutedEvent ClearedEvent = EventManager.RegisterRoutedEvent("Cleared", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ClearAllButton));

        public event RoutedEventHandler Cleared
        {
            add { AddHandler(ClearedEvent, value); }
            remove { RemoveHandler(ClearedEvent, value); }
        }

        protected RoutedEventArgs RaiseClearedEvent()
        {
            return RaiseClearedEvent(this);
        }

        /// <summary>
        /// Static so other code in the assembly can raise Cleared from any element. A null target
        /// raises nothing and returns null; otherwise the args are returned so the caller can read
        /// Handled.
        /// </summary>
        internal static RoutedEventArgs RaiseClearedEvent(DependencyObject target)
        {
            if (target == null)
                return null;

            RoutedEventArgs args = new RoutedEventArgs { RoutedEvent = ClearedEvent };
            Helpers.RoutedEventHelper.RaiseEvent(target, args);
            return args;
        }
    }
}
