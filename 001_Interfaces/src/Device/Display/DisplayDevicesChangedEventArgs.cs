/*
 * Settable event data naming a display device, its path, and whether it was removed.
 */
using System;

namespace Interfaces.Device.Display
{
    public class DisplayDevicesChangedEventArgs : EventArgs
    {
        public bool Removed { get; set; }
        public string DeviceName { get; set; }
        public string DevicePath { get; set; }
    }
}
