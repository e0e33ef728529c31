// Stand-in for System.Windows.Media.Imaging.BitmapImage of WPF's PresentationCore (not in Mono):
// named in signatures only (IEncashmentManager.GetEncashCheckImage); nothing under test draws.
namespace System.Windows.Media.Imaging
{
    public class BitmapImage
    {
    }
}
