/*
 * Describes a WPF image cache that returns BitmapImage and ImageBrush objects by URI, with
 * fallback no-image brush and bitmap. It can clear itself and run a cache-and-validate pass that
 * reports completion through an optional callback.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Interfaces.Repository
{
    public interface ICachedImageRepository
    {
        Brush NoImageBrush { get; }
        BitmapImage NoImageBitmap { get; }

        void ClearCache();

        void CacheAndValidateIntergity(Action completeCallback = null);

        BitmapImage GetBitmapImage(Uri imageUri);

        ImageBrush GetImage(Uri imageUri, Stretch stretch = Stretch.Uniform, AlignmentY alignment = AlignmentY.Top);
    }
}
