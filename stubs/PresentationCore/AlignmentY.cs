// Stand-in for System.Windows.Media.AlignmentY of WPF's PresentationCore (not in Mono): named in
// signatures only (ICachedImageRepository), with WPF's values.
namespace System.Windows.Media
{
    public enum AlignmentY
    {
        Top,
        Center,
        Bottom
    }
}
