/*
 * Two hooks for an object whose window is closing: WindowClosing and WindowClosed.
 */
namespace Interfaces.UI
{
    public interface ICloseNotifiable
    {
        void WindowClosing();
        void WindowClosed();
    }
}
