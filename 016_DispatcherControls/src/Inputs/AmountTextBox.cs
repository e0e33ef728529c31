/*
 * Extends ExtTextBox with two optional amount limits and a flag for showing a commissions grid,
 * all stored as dependency properties so styles and bindings can read them. No code here checks an
 * entered amount against the limits.
 */
using System.Windows;

namespace Dispatcher.Controls.Inputs
{
    public class AmountTextBox : ExtTextBox
    {
        /// <summary>
        /// Both limits default to null, which leaves that side of the range unset until a binding
        /// or caller assigns it.
        /// </summary>
        public static readonly DependencyProperty PayMinProperty = DependencyProperty.Register("PayMin", typeof(decimal?), typeof(AmountTextBox), new PropertyMetadata(null));
        public static readonly DependencyProperty PayMaxProperty = DependencyProperty.Register("PayMax", typeof(decimal?), typeof(AmountTextBox), new PropertyMetadata(null));
        public static readonly DependencyProperty ShowCommissionsGridProperty = DependencyProperty.Register("ShowCommissionsGrid", typeof(bool), typeof(AmountTextBox), new PropertyMetadata(false));

        static AmountTextBox()
        {
            // Points the default style key at this type, so the theme's style for AmountTextBox is
            // applied rather than the ExtTextBox style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AmountTextBox), new FrameworkPropertyMetadata(typeof(AmountTextBox)));
        }

        public decimal? PayMin
        {
            get { return (decimal?)GetValue(PayMinProperty); }
            set { SetValue(PayMinProperty, value); }
        }

        public decimal? PayMax
        {
            get { return (decimal?)GetValue(PayMaxProperty); }
            set { SetValue(PayMaxProperty, value); }
        }

        public bool ShowCommissionsGrid
        {
            get { return (bool)GetValue(ShowCommissionsGridProperty); }
            set { SetValue(ShowCommissionsGridProperty, value); }
        }
    }
}
