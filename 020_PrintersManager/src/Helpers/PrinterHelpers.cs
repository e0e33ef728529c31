using System.Drawing;
using Gma.QrCodeNet.Encoding.Windows.Controls;
using SettingsConfig;
using Utilities;

namespace PrintersManager.Helpers
{
    public static class PrinterHelpers
    {
        /// <summary>
        /// The QR code of the text, sized by the code itself, at the error-correction level of the
        /// printer settings.
        /// </summary>
        public static Bitmap QrCodeFromText(string text)
        {
            using (var control = new QrCodeControl())
            {
                control.AutoSize = true;
                control.Text = text;
                control.ErrorCorrectionLevel = DependencyManager.Resolve<SettingsManager>().Settings.PrintersSettings.QrErrorCorrectionLevel;
                var image = new Bitmap(control.Size.Width, control.Size.Height);
                control.DrawToBitmap(image, new Rectangle(new Point(0, 0), image.Size));
                return image;
            }
        }
    }
}
