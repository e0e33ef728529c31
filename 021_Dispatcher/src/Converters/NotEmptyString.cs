using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace Dispatcher.Converters
{
    /// <summary>
    /// True when the bound text is neither null nor empty, for a control that needs the text to
    /// act. Used from XAML as a markup extension: Converter={converters:NotEmptyString}.
    /// </summary>
    public class NotEmptyString : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !string.IsNullOrEmpty(value?.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
