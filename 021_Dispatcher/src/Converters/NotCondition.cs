using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace Dispatcher.Converters
{
    /// <summary>
    /// Inverts a bool, for IsEnabled bound to a condition that disables the control. Used from XAML
    /// as a markup extension: Converter={converters:NotCondition}.
    /// </summary>
    public class NotCondition : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool && (bool)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool && (bool)value);
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
