/*
 * Describes an image source that returns a list of bitmaps and can refresh its cache.
 */
using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace Interfaces.Repository
{
    public interface IZalletiaImageRepository
    {
        List<BitmapImage> GetBitmaps();

        void UpdateCache();
    }
}
