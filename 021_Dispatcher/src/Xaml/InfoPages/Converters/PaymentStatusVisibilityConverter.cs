/*
 * Shows the bound element when the value converts to true and collapses it otherwise, so a hidden
 * status takes no layout space; converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Dispatcher.Xaml.InfoPages.Converters
{
    class PaymentStatusVisibilityConverter : IValueConverter
    {      
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Utilities.ExtensionHelpers.ConverterHelper.ToBoolean(value) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
