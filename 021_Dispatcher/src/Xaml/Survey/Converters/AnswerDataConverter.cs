/*
 * A value converter that passes strings through unchanged in both directions and turns null or any
 * non-string value into an empty string.
 */
using System;
using System.Windows.Data;

namespace Dispatcher.Xaml.Survey.Converters
{
  public class AnswerDataConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      var data = value as string;
      // For example, null or a boxed int 5 both come back as "".
      return data ?? string.Empty;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      var converted = value as string;
      return converted ?? string.Empty;
    }
  }
}
