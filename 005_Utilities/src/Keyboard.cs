using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Input;

namespace Utilities
{
    /// <summary>
    /// Characters that keys give in a keyboard layout, for labelling on-screen keyboards.
    /// </summary>
    public static class Keyboard
    {
        private const int VkShift = 0x10;
        private const int VkControl = 0x11;
        private const int VkMenu = 0x12;
        private const byte Pressed = 0x80;
        private const uint MapVkToVsc = 0;
        private const uint KlfNoTellShell = 0x80;

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr LoadKeyboardLayout(string keyboardLayoutId, uint flags);

        [DllImport("user32.dll")]
        private static extern uint MapVirtualKeyEx(uint code, uint mapType, IntPtr keyboardLayout);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int ToUnicodeEx(uint virtualKey, uint scanCode, byte[] keyState,
            [Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder buffer, int bufferSize, uint flags, IntPtr keyboardLayout);

        /// <summary>
        /// The text the key types in the layout of the language lcid, with Shift (upper) and
        /// AltGr held as given; empty for keys that type nothing and when Windows cannot tell.
        /// </summary>
        public static string ToUnicodeSafe(Key key, bool upper, bool altGr, int lcid)
        {
            try
            {
                var layout = LoadKeyboardLayout(lcid.ToString("X8"), KlfNoTellShell);
                var virtualKey = (uint)KeyInterop.VirtualKeyFromKey(key);
                var state = new byte[256];
                if (upper)
                    state[VkShift] = Pressed;
                if (altGr)
                    state[VkControl] = state[VkMenu] = Pressed;

                var buffer = new StringBuilder(8);
                var count = ToUnicodeEx(virtualKey, MapVirtualKeyEx(virtualKey, MapVkToVsc, layout), state, buffer, buffer.Capacity, 0, layout);
                if (count < 0)
                {
                    // A dead key: a second call clears it from the layout's state; its own
                    // character is in the buffer.
                    ToUnicodeEx(virtualKey, MapVirtualKeyEx(virtualKey, MapVkToVsc, layout), state, new StringBuilder(8), 8, 0, layout);
                    return buffer.Length > 0 ? buffer.ToString(0, 1) : string.Empty;
                }
                return buffer.ToString(0, Math.Min(count, buffer.Length));
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
