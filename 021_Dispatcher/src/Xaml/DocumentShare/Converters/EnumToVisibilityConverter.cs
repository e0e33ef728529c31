/*
 * Maps an enum value to Visible when it is a defined member whose name equals the converter
 * parameter, ignoring case, and to Collapsed otherwise, including a null value or parameter;
 * ConvertBack returns false.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Dispatcher.Xaml.DocumentShare.Converters
{
    public class EnumToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || parameter == null)
            {
                return Visibility.Collapsed;
            }

            var strParameter = parameter.ToString();
            if (Enum.IsDefined(value.GetType(), value))
            {
                // Example: value PassportType.IdCard with parameter "idcard" gives Visible, while
                // parameter "Passport" gives Collapsed.
                return value.ToString().Equals(strParameter, StringComparison.OrdinalIgnoreCase)
                           ? Visibility.Visible
                           : Visibility.Collapsed;
            }

            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return false;
        }
    }
}
