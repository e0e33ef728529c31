using System;
using System.ComponentModel;
using System.IO;
using System.IO.Ports;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Utilities
{
    /// <summary>
    /// Works around two faults of SerialPort with USB serial adapters on Windows: a port left with
    /// fAbortOnError set refuses every read after the first line error, and a port whose device
    /// was pulled throws from Close. Elsewhere there is nothing to fix.
    /// </summary>
    public static class SerialPortFixer
    {
        private const uint GenericReadWrite = 0x80000000 | 0x40000000;
        private const uint OpenExisting = 3;
        private const int AbortOnErrorBit = 14;

        /// <summary>
        /// Clears fAbortOnError in the port's DCB before SerialPort opens it (Windows only).
        /// </summary>
        public static void Execute(string portName)
        {
            if (string.IsNullOrEmpty(portName) || Environment.OSVersion.Platform != PlatformID.Win32NT)
                return;

            using (var handle = CreateFile(@"\\.\" + portName, GenericReadWrite, 0, IntPtr.Zero, OpenExisting, 0, IntPtr.Zero))
            {
                if (handle.IsInvalid)
                    throw new IOException($"Port {portName}: " + new Win32Exception(Marshal.GetLastWin32Error()).Message);

                var dcb = new Dcb { DCBlength = (uint)Marshal.SizeOf(typeof(Dcb)) };
                if (!GetCommState(handle, ref dcb))
                    throw new Win32Exception(Marshal.GetLastWin32Error());

                dcb.Flags &= ~(1u << AbortOnErrorBit);
                if (!SetCommState(handle, ref dcb))
                    throw new Win32Exception(Marshal.GetLastWin32Error());
            }
        }

        /// <summary>
        /// Closes and disposes the port, ignoring the errors of a device that is already gone.
        /// </summary>
        public static void SafeDisconnect(SerialPort port)
        {
            if (port == null)
                return;
            try
            {
                if (port.IsOpen)
                {
                    port.DiscardInBuffer();
                    port.DiscardOutBuffer();
                }
            }
            catch (Exception)
            {
            }
            try
            {
                port.Close();
            }
            catch (Exception)
            {
            }
            try
            {
                port.Dispose();
            }
            catch (Exception)
            {
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct Dcb
        {
            public uint DCBlength;
            public uint BaudRate;
            public uint Flags;
            public ushort wReserved;
            public ushort XonLim;
            public ushort XoffLim;
            public byte ByteSize;
            public byte Parity;
            public byte StopBits;
            public byte XonChar;
            public byte XoffChar;
            public byte ErrorChar;
            public byte EofChar;
            public byte EvtChar;
            public ushort wReserved1;
        }

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern SafeFileHandle CreateFile(string fileName, uint access, uint shareMode, IntPtr security, uint creation, uint flags, IntPtr template);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GetCommState(SafeFileHandle handle, ref Dcb dcb);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool SetCommState(SafeFileHandle handle, ref Dcb dcb);
    }
}
