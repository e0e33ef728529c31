using System;
using System.Drawing;
using Interfaces.Printers.Enum;

namespace Utilities.GenCode128
{
    /// <summary>
    /// Draws Code 128 barcodes.
    /// </summary>
    public static class Code128Rendering
    {
        /// <summary>
        /// Quiet zone on each side, in modules.
        /// </summary>
        private const int QuietZoneModules = 10;

        /// <summary>
        /// Width of one module, in pixels, for printed barcodes.
        /// </summary>
        private const int PrintBarWeight = 2;

        /// <summary>
        /// Black bars on white; each module is barWeight pixels wide and the bars are heightScale
        /// times as high as the image is wide.
        /// </summary>
        public static Image MakeBarcodeImage(string inputData, int barWeight, bool addQuietZone, float heightScale)
        {
            var codes = new Code128Content(inputData).Codes;

            var modules = 0;
            foreach (var code in codes)
            {
                foreach (var width in Code128Code.Widths(code))
                    modules += width;
            }
            if (addQuietZone)
                modules += 2 * QuietZoneModules;

            var imageWidth = modules * barWeight;
            var imageHeight = Math.Max(1, (int)(imageWidth * heightScale));
            var bitmap = new Bitmap(imageWidth, imageHeight);
            using (var graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(Color.White);
                var cursor = addQuietZone ? QuietZoneModules * barWeight : 0;
                foreach (var code in codes)
                {
                    var widths = Code128Code.Widths(code);
                    for (var element = 0; element < widths.Length; element++)
                    {
                        var elementWidth = widths[element] * barWeight;
                        if (element % 2 == 0)
                            graphics.FillRectangle(Brushes.Black, cursor, 0, elementWidth, imageHeight);
                        cursor += elementWidth;
                    }
                }
            }
            return bitmap;
        }

        /// <summary>
        /// A barcode for the printer: turned by rotate, shrunk to maxWidth when wider, and placed
        /// on a white strip maxWidth wide as align says.
        /// </summary>
        public static Bitmap GetBarcode128AsImage(string text, bool addQuietZone, AlignType align, RotateFlipType rotate, float scale, int maxWidth)
        {
            using (var barcode = MakeBarcodeImage(text, PrintBarWeight, addQuietZone, scale))
            {
                barcode.RotateFlip(rotate);
                var width = barcode.Width;
                var height = barcode.Height;
                if (maxWidth > 0 && width > maxWidth)
                {
                    height = Math.Max(1, height * maxWidth / width);
                    width = maxWidth;
                }

                var stripWidth = Math.Max(width, maxWidth);
                var left = 0;
                if (align == AlignType.AlignTypeCenter)
                    left = (stripWidth - width) / 2;
                else if (align == AlignType.AlignTypeRight)
                    left = stripWidth - width;

                var result = new Bitmap(stripWidth, height);
                using (var graphics = Graphics.FromImage(result))
                {
                    graphics.Clear(Color.White);
                    graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                    graphics.DrawImage(barcode, left, 0, width, height);
                }
                return result;
            }
        }
    }
}
