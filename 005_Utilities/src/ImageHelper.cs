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

        /// <summary>
        /// A QR code of the text as a PNG data URI, each module pixelsPerModule pixels wide.
        /// </summary>
        public static string GetQrCodeDataUri(string text, int pixelsPerModule)
        {
            using (var generator = new QRCoder.QRCodeGenerator())
            using (var data = generator.CreateQrCode(text ?? string.Empty, QRCoder.QRCodeGenerator.ECCLevel.M))
            {
                var png = new QRCoder.PngByteQRCode(data).GetGraphic(pixelsPerModule);
                return "data:image/png;base64," + Convert.ToBase64String(png);
            }
        }

        /// <summary>
        /// Renders the HTML to an image of the given size.
        /// </summary>
        public static System.Windows.Media.Imaging.BitmapImage GetImageFromHtml(string html, int width, int height)
        {
            var encoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
            encoder.Frames.Add(TheArtOfDev.HtmlRenderer.WPF.HtmlRender.RenderToImage(html, width, height));
            var stream = new MemoryStream();
            encoder.Save(stream);
            stream.Position = 0;
            var image = new System.Windows.Media.Imaging.BitmapImage();
            image.BeginInit();
            image.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
            image.StreamSource = stream;
            image.EndInit();
            return image;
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
