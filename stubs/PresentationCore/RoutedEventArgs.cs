// Stand-in for System.Windows.RoutedEventArgs of WPF's PresentationCore (not in Mono): the base
// of the dialog event arguments that IUIManager's signatures name; nothing under test routes events.
namespace System.Windows
{
    public class RoutedEventArgs : EventArgs
    {
    }
}
