using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using Interfaces.Device.Display;

namespace Dispatcher.Helpers
{
    /// <summary>
    /// Tells when a monitor is plugged in or removed: Register asks Windows for the monitor device
    /// notifications of the window (WM_DEVICECHANGE) and raises DisplayDevicesChanged with the
    /// device's path; Dispose stops them.
    /// </summary>
    public class DeviceListener : IDisposable
    {
        /// <summary>
        /// Only arrivals and removals of this device interface class are reported.
        /// </summary>
        private static readonly Guid MonitorInterfaceGuid = new Guid("E6F07B5F-EE97-4A90-B076-33F57BF4EAA7");
        private const int WmDeviceChange = 0x0219;
        private const int DbtDeviceArrival = 0x8000;
        private const int DbtDeviceRemoveComplete = 0x8004;
        private const int DbtDevtypDeviceInterface = 5;

        private HwndSource _source;
        private IntPtr _notification;

        public event EventHandler<DisplayDevicesChangedEventArgs> DisplayDevicesChanged;

        public void Register(Window window)
        {
            // The window must already have a handle. Otherwise FromHwnd gives null and nothing is
            // registered.
            _source = HwndSource.FromHwnd(new WindowInteropHelper(window).Handle);
            if (_source == null)
                return;

            // The hook is added before registering, so no notification arrives without a handler.
            _source.AddHook(WndProc);
            var filter = new DevBroadcastDeviceInterface
            {
                Size = Marshal.SizeOf(typeof(DevBroadcastDeviceInterface)),
                DeviceType = DbtDevtypDeviceInterface,
                ClassGuid = MonitorInterfaceGuid
            };
            // Flags 0 means the recipient is a window handle. Zero is returned on failure, and
            // Dispose then skips unregistering.
            _notification = RegisterDeviceNotification(_source.Handle, ref filter, 0);
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            var eventType = wParam.ToInt32();
            if (msg != WmDeviceChange || (eventType != DbtDeviceArrival && eventType != DbtDeviceRemoveComplete) || lParam == IntPtr.Zero)
                return IntPtr.Zero;

            var header = (DevBroadcastDeviceInterface)Marshal.PtrToStructure(lParam, typeof(DevBroadcastDeviceInterface));
            // Other device types use other structure layouts, so their path cannot be read this
            // way.
            if (header.DeviceType != DbtDevtypDeviceInterface)
                return IntPtr.Zero;

            // The device path follows the fixed part of the structure as a zero-terminated string.
            var path = Marshal.PtrToStringUni(IntPtr.Add(lParam, Marshal.OffsetOf(typeof(DevBroadcastDeviceInterface), "Name").ToInt32()));
            DisplayDevicesChanged?.Invoke(this, new DisplayDevicesChangedEventArgs
            {
                Removed = eventType == DbtDeviceRemoveComplete,
                DevicePath = path,
                DeviceName = path?.Split('#').Length > 1 ? path.Split('#')[1] : path
            });
            // The message is not marked handled, so other hooks still receive it.
            return IntPtr.Zero;
        }

        public void Dispose()
        {
            // Fields are reset, so a second Dispose does nothing.
            if (_notification != IntPtr.Zero)
            {
                UnregisterDeviceNotification(_notification);
                _notification = IntPtr.Zero;
            }
            _source?.RemoveHook(WndProc);
            _source = null;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct DevBroadcastDeviceInterface
        {
            public int Size;
            public int DeviceType;
            public int Reserved;
            public Guid ClassGuid;
            /// <summary>
            /// Name only marks the offset where the variable-length path starts; Size covers just
            /// the fixed part.
            /// </summary>
            public short Name;
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr RegisterDeviceNotification(IntPtr recipient, ref DevBroadcastDeviceInterface filter, int flags);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool UnregisterDeviceNotification(IntPtr handle);
    }
}
