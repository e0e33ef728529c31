/*
 * Provides a value converter that turns a value into a relative pack URI for a flag image, plus
 * the partial declaration that gives MediaPlayerWindow its Window base class.
 */
using System.Windows;

namespace AdvertisementMonitor
{
    /// <summary>
    /// Конвертер для получения URI изображения флага
    /// </summary>
    public class SymbolToUriConverter: System.Windows.Data.IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value's string form becomes the file name, e.g. de gives Flags/de.png;
            // ConvertBack returns null, so the conversion is one-way.
            return new System.Uri(string.Format("/AdvertisementPlayer;component/Flags/{0}.png", value), System.UriKind.Relative);
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }

    public partial class MediaPlayerWindow : Window
    {

    }
}
