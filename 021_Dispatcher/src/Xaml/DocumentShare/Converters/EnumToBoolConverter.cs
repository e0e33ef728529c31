/*
 * Converts an enum value to true when it is a defined member whose name matches the converter
 * parameter, ignoring case; null inputs give false, and ConvertBack returns false whatever it
 * receives.
 */
using System;
using System.Windows.Data;

namespace Dispatcher.Xaml.DocumentShare.Converters
{
    public class EnumToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || parameter == null)
            {
                return false;
            }

            var strParameter = parameter.ToString();
            // Enum.IsDefined throws for a value that isn't an enum.
            if (Enum.IsDefined(value.GetType(), value))
            {
                return value.ToString().Equals(strParameter, StringComparison.OrdinalIgnoreCase);
            }

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return false;
        }
    }
}
