using System;
using System.Windows.Data;

namespace Dispatcher.Xaml.Survey.Converters
{
  /// <summary>
  /// Converts Survey Data to boolean for allow/disallow button enabled state
  /// </summary>
  public class SurveyDataConverter : IValueConverter
  {
    /// <summary>
    /// Returns true only for a non-empty string. Null or any other type gives false.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      return !string.IsNullOrEmpty(value as string);
    }

    /// <summary>
    /// Passes a string through unchanged and turns anything else into null.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      return value as string;
    }
  }
}
