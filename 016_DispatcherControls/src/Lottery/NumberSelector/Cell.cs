/*
 * A toggle button holding an integer Value whose change callback copies the new number into
 * Content. Its look comes from a theme style keyed to Cell.
 */
namespace Dispatcher.Controls.Lottery.NumberSelector
{
    using System.Windows;
    using System.Windows.Controls.Primitives;

    public class Cell : ToggleButton
    {
        public static readonly DependencyProperty ValueProperty;

        static Cell()
        {
            ValueProperty = DependencyProperty.Register("Value", typeof(int), typeof(Cell), new PropertyMetadata(0, ValuePropertyChangedCallback));

            DefaultStyleKeyProperty.OverrideMetadata(typeof(Cell), new FrameworkPropertyMetadata(typeof(Cell)));
        }

        /// <summary>
        /// Runs only when Value actually changes, so a Cell left at the default 0 keeps whatever
        /// Content it had.
        /// </summary>
        private static void ValuePropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
            => ((Cell)dependencyObject).Content = args.NewValue;

        public int Value
        {
            get { return (int)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
    }
}
