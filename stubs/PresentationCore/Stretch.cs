// Stand-in for System.Windows.Media.Stretch of WPF's PresentationCore (not in Mono): named in
// signatures only (ICachedImageRepository), with WPF's values.
namespace System.Windows.Media
{
    public enum Stretch
    {
        None,
        Fill,
        Uniform,
        UniformToFill
    }
}
