using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using QRCoder;

namespace Dispatcher.Converters
{
    /// <summary>
    /// Turns a text into the image of its QR code. The parameter is the key of the skin's brush
    /// for the dark modules (or a Brush); black when none is found. Empty text gives no image.
    /// </summary>
    public class TextToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = value as string;
            if (string.IsNullOrEmpty(text))
                return null;

            var brush = parameter as Brush
                        ?? (parameter is string key ? Application.Current?.TryFindResource(key) as Brush : null)
                        ?? Brushes.Black;

            using (var generator = new QRCodeGenerator())
            using (var data = generator.CreateQrCode(text, QRCodeGenerator.ECCLevel.M))
            {
                var size = data.ModuleMatrix.Count;
                var modules = new GeometryGroup();
                for (var y = 0; y < size; y++)
                    for (var x = 0; x < size; x++)
                        if (data.ModuleMatrix[y][x])
                            modules.Children.Add(new RectangleGeometry(new Rect(x, y, 1, 1)));

                var drawing = new DrawingGroup();
                drawing.Children.Add(new GeometryDrawing(Brushes.White, null, new RectangleGeometry(new Rect(0, 0, size, size))));
                drawing.Children.Add(new GeometryDrawing(brush, null, modules));
                var image = new DrawingImage(drawing);
                image.Freeze();
                return image;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
