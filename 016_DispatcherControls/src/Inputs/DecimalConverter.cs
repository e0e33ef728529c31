using System;
using System.Globalization;
using System.Windows.Data;

namespace Dispatcher.Controls.Inputs
{
	/// <summary>
	/// Shows a decimal with the format given as the parameter ("N2" when none) and reads typed
	/// digits back, with '.' or ',' as the decimal separator and spaces as group separators. Text
	/// that holds no number reads back as 0, so that a cleared input counts as a zero amount.
	/// </summary>
	public class DecimalConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value == null)
			{
				return string.Empty;
			}
			var format = parameter as string ?? "N2";
			return System.Convert.ToDecimal(value, CultureInfo.InvariantCulture).ToString(format, culture ?? CultureInfo.CurrentCulture);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var text = (value as string ?? string.Empty).Replace(" ", string.Empty).Replace('\u00A0'.ToString(), string.Empty).Replace(',', '.');
			decimal result;
			if (!decimal.TryParse(text, NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out result))
			{
				result = 0m;
			}
			return result;
		}
	}
}
