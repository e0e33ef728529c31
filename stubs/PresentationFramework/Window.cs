// Stand-in for System.Windows.Window of WPF's PresentationFramework (not in Mono): lets a class
// that keeps a window in a field load (the advertisement player); no window opens under test.
namespace System.Windows
{
    public class Window
    {
        public void Close()
        {
        }
    }
}
