/*
 * Turns four bound flags (batch started, batch ended, global info received, error) into whether
 * the batch check box is enabled.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Dispatcher.Xaml.PaymentBatch.Converters
{
    public class BatchChangeCheckBoxBoolConverter : IMultiValueConverter
    {
        #region Методы

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Values are read by position, so the binding must supply at least four; a value that
            // is not a bool becomes null here.
            var isStartBatch = values[0] as bool?;
            var isEndBatch = values[1] as bool?;
            var isGlobalInfoReceived = values[2] as bool?;
            var isError = values[3] as bool?;

            // Only an explicit true for the error flag disables the box here. A null error flag
            // does not.
            if (isGlobalInfoReceived == true || isError == true)
            {
                return false;
            }

            // Example: started true and ended false gives true; both true gives false; if either
            // is null the box stays enabled.
            if (isStartBatch != null && isEndBatch != null)
                return ((bool)isStartBatch) && !((bool)isEndBatch);

            return true;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
