using System;
using Interfaces.Device;
using Interfaces.Device.Builders;

namespace DeviceManager.Builders
{
    /// <summary>
    /// Opens a device on the COM port the search manager offers, through the device's own
    /// Open(port); the last port that answered is tried first on the next Open.
    /// </summary>
    public abstract class ComPortDeviceBuilder<TDevice> : IComPortDeviceBuilder<TDevice> where TDevice : IDevice
    {
        private readonly Func<string, bool> _openPort;
        private string _portName;

        protected ComPortDeviceBuilder(TDevice device, Func<string, bool> openPort)
        {
            Device = device;
            _openPort = openPort;
        }

        public TDevice Device { get; }

        public bool IsBusy => false;

        public bool Open(bool needPing) => _portName != null && _openPort(_portName);

        public bool Open(string portName, bool needPing)
        {
            if (!_openPort(portName))
                return false;

            _portName = portName;
            return true;
        }
    }
}
