using System.Runtime.InteropServices;

namespace Utilities
{
    /// <summary>
    /// Key presses sent to the active window, as from the keyboard.
    /// </summary>
    public static class HIDHelper
    {
        private const byte VkControl = 0x11;
        private const byte VkF2 = 0x71;
        private const uint KeyUp = 0x0002;

        [DllImport("user32.dll")]
        private static extern void keybd_event(byte virtualKey, byte scanCode, uint flags, System.UIntPtr extraInfo);

        /// <summary>
        /// Presses and releases Ctrl+F2 (the watchdog's pause keys).
        /// </summary>
        public static void ClickCtrlF2()
        {
            keybd_event(VkControl, 0, 0, System.UIntPtr.Zero);
            keybd_event(VkF2, 0, 0, System.UIntPtr.Zero);
            keybd_event(VkF2, 0, KeyUp, System.UIntPtr.Zero);
            keybd_event(VkControl, 0, KeyUp, System.UIntPtr.Zero);
        }
    }
}
