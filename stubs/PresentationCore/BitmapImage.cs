// Stand-in for the few WPF PresentationCore types (not in Mono) that the interfaces name in their
// signatures: nothing under test draws, only the signatures must resolve.
namespace System.Windows.Media.Imaging
{
    public class BitmapImage
    {
    }
}

namespace System.Windows.Media
{
    public abstract class Brush
    {
    }

    public class ImageBrush : Brush
    {
    }

    public enum Stretch
    {
        None,
        Fill,
        Uniform,
        UniformToFill
    }

    public enum AlignmentY
    {
        Top,
        Center,
        Bottom
    }
}

namespace System.Windows
{
    public class UIElement
    {
    }

    public class RoutedEventArgs : EventArgs
    {
    }
}
