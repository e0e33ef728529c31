// Stand-in for System.Windows.UIElement of WPF's PresentationCore (not in Mono): named in
// signatures only (IUIManager.ShowMessageBox); nothing under test shows an element.
namespace System.Windows
{
    public class UIElement
    {
    }
}
