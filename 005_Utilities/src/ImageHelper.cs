using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using Utilities.GenCode128;

namespace Utilities
{
    /// <summary>
    /// Image preparation for receipts and screens.
    /// </summary>
    public static class ImageHelper
    {
        /// <summary>
        /// An image wider than maxWidth is scaled down to it, keeping its ratio; others are copied
        /// unchanged.
        /// </summary>
        public static Bitmap ResizeBitmap(Bitmap image, int maxWidth)
        {
            if (image.Width <= maxWidth)
                return new Bitmap(image);
            var height = Math.Max(1, image.Height * maxWidth / image.Width);
            var result = new Bitmap(maxWidth, height);
            using (var graphics = Graphics.FromImage(result))
            {
                graphics.Clear(Color.White);
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphics.DrawImage(image, new Rectangle(0, 0, maxWidth, height));
            }
            return result;
        }

        /// <summary>
        /// Cuts the image into full-width stripes of at most blockHeight rows, top to bottom.
        /// </summary>
        public static List<Bitmap> SliceImage(Bitmap image, int blockHeight)
        {
            var result = new List<Bitmap>();
            for (var top = 0; top < image.Height; top += blockHeight)
            {
                var height = Math.Min(blockHeight, image.Height - top);
                result.Add(image.Clone(new Rectangle(0, top, image.Width, height), image.PixelFormat));
            }
            return result;
        }

        /// <summary>
        /// A Code 128 barcode as a PNG data URI, each module barWeight pixels wide.
        /// </summary>
        public static string GetBarcode128DataUri(string text, int barWeight)
        {
            using (var image = Code128Rendering.MakeBarcodeImage(text, barWeight, true, 0.25f))
            {
                return ToPngDataUri(image);
            }
        }

        private static string ToPngDataUri(Image image)
        {
            using (var stream = new MemoryStream())
            {
                image.Save(stream, ImageFormat.Png);
                return "data:image/png;base64," + Convert.ToBase64String(stream.ToArray());
            }
        }
    }
}
