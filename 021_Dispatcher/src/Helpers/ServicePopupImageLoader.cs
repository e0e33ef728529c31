/*
 * Loads an optional popup image for a service from its parameters, returning the display mode and
 * handing the image back through the out parameter. A None mode, a missing file or any exception
 * gives None with a null image, so the page is simply shown without a picture. The bitmap is fully
 * read into memory and frozen before it is returned.
 */
using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Interfaces;
using log4net;
using Garvifen.BusinessObjects.Service;

namespace Dispatcher.Helpers
{
    public static class ServicePopupImageLoader
    {
        private static readonly ILog Logger = LogManager.GetLogger("ServicePopupImageLoader");

        public static ServicePopupImageMode TryLoad(IServiceParametersProvider parameters, out ImageSource image)
        {
            // The image stays null on every path that returns None.
            image = null;

            try
            {
                string path = parameters.GetValue<string>("PopupImage");
                string modeRaw = parameters.GetValue<string>("PopupImageMode");
                ServicePopupImageMode mode = ServicePopupImageModeHelper.Resolve(path, modeRaw);

                // When the resolver returns None, the method stops before touching the file
                // system.
                if (mode == ServicePopupImageMode.None)
                    return ServicePopupImageMode.None;

                if (!File.Exists(path))
                {
                    Logger.Warn($"Картинку сервісу не знайдено ({path}), показуємо сторінку без неї");
                    return ServicePopupImageMode.None;
                }

                image = LoadBitmap(path);
                return mode;
            }
            catch (Exception ex)
            {
                Logger.Error("Не вдалося завантажити картинку сервісу", ex);
                image = null;
                return ServicePopupImageMode.None;
            }
        }

        private static BitmapImage LoadBitmap(string path)
        {
            var bitmap = new BitmapImage();

            // FileShare.ReadWrite lets the file be read even while another process has it open for
            // writing.
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                bitmap.BeginInit();
                // OnLoad decodes all the data during EndInit, so the bitmap stays valid after the
                // stream is disposed at the end of the using block.
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.StreamSource = stream;
                bitmap.EndInit();
            }

            // A frozen bitmap is immutable and can be used from threads other than the one that
            // created it.
            bitmap.Freeze();
            return bitmap;
        }
    }
}
