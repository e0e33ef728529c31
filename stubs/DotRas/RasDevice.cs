// Plain stand-in for DotRas (Windows RAS): no dial-up devices exist here, so none are listed.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace DotRas
{
    public enum RasDeviceType
    {
        Modem,
        Isdn,
        Vpn,
        Pppoe
    }

    public class RasDevice
    {
        public string Name { get; set; }
        public RasDeviceType DeviceType { get; set; }

        public static ReadOnlyCollection<RasDevice> GetDevices()
        {
            return new ReadOnlyCollection<RasDevice>(new List<RasDevice>());
        }
    }

    public class RasException : System.Exception
    {
        public RasException(string message) : base(message) { }
    }
}
