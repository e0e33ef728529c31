// Plain stand-in for TheArtOfDev.HtmlRenderer.WPF.HtmlRender (an HTML renderer is not rebuilt here):
// RenderToImage gives a blank white image of the requested size.
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace TheArtOfDev.HtmlRenderer.WPF
{
    public static class HtmlRender
    {
        public static BitmapFrame RenderToImage(string html, int maxWidth = 0, int maxHeight = 0)
        {
            int width = maxWidth > 0 ? maxWidth : 1, height = maxHeight > 0 ? maxHeight : 1;
            var pixels = new byte[width * height * 4];
            for (var i = 0; i < pixels.Length; i++) pixels[i] = 0xFF;
            var source = BitmapSource.Create(width, height, 96, 96, PixelFormats.Bgra32, null, pixels, width * 4);
            return BitmapFrame.Create(source);
        }
    }
}
