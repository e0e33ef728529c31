// Stand-in for System.Windows.Media.Brush of WPF's PresentationCore (not in Mono): named in
// signatures only (ICachedImageRepository); nothing under test paints.
namespace System.Windows.Media
{
    public abstract class Brush
    {
    }
}
