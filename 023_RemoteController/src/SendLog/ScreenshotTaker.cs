using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;

namespace RemoteController.SendLog
{
    internal static class ScreenshotTaker
    {
        /// <summary>The whole desktop, all screens, as JPEG.</summary>
        public static byte[] GetScreenshotData()
        {
            // VirtualScreen may start at negative coordinates when a screen sits left of or above
            // the main one; copying from its Left and Top to 0,0 keeps every screen in the bitmap.
            var bounds = SystemInformation.VirtualScreen;
            using (var bitmap = new Bitmap(bounds.Width, bounds.Height))
            {
                using (var graphics = Graphics.FromImage(bitmap))
                    graphics.CopyFromScreen(bounds.Left, bounds.Top, 0, 0, bounds.Size);
                using (var memory = new MemoryStream())
                {
                    bitmap.Save(memory, ImageFormat.Jpeg);
                    return memory.ToArray();
                }
            }
        }
    }
}
