using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace Dispatcher.Controls.Converters.Keyboard
{
	/// <summary>
	/// Shows a key only when it has a key in the current view: values are Key, NumberKey and
	/// IsNumberView, in that order. A key with Key.None in the view shown is collapsed.
	/// </summary>
	public class KeyboardKeyVisibilityConverter : IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			var key = values.Length > 0 && values[0] is Key ? (Key)values[0] : Key.None;
			var numberKey = values.Length > 1 && values[1] is Key ? (Key)values[1] : Key.None;
			var isNumberView = values.Length > 2 && values[2] is bool && (bool)values[2];

			return (isNumberView ? numberKey : key) == Key.None ? Visibility.Collapsed : Visibility.Visible;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
