/*
 * Chooses a highlight brush: a bound value of exactly boolean true yields the converter parameter,
 * and anything else, including null, yields DefaultColor.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Dispatcher.Xaml.PaymentBatch.Data
{
    public class InvalidAmountHighligher : IValueConverter
    {
        #region Свойства

        public Brush DefaultColor { get; set; }

        #endregion

        #region Методы

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // object.Equals compares boxed values, so a string "True" does not match.
            if (Equals(value, true))
            {
                return parameter;
            }

            return DefaultColor;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
