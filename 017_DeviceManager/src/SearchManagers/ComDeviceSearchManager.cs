using Interfaces.DB;
using Interfaces.Device;
using Interfaces.Device.Builders;
using Utilities;

namespace DeviceManager.SearchManagers
{
    /// <summary>
    /// Searches for a device where it was last (or where the settings put it), then port by port among
    /// the free serial ports; the port where it answers is reserved for it.
    /// </summary>
    public class ComDeviceSearchManager<TDevice> : DeviceSearchManager<TDevice> where TDevice : IDevice
    {
        private readonly IComPortDeviceBuilder<TDevice> _builder;

        public ComDeviceSearchManager(IComPortDeviceBuilder<TDevice> builder, IDBKioskDeviceManager kioskDeviceManager) : base(builder, kioskDeviceManager)
        {
            _builder = builder;
        }

        protected override bool SearchDevice()
        {
            if (_builder.Open(true))
                return true;

            foreach (var port in SerialPortManager.AvaliablePorts)
            {
                Logger.Info($"{typeof(TDevice).Name}: trying {port}...");
                if (_builder.Open(port, true))
                {
                    SerialPortManager.ReservePort(port);
                    return true;
                }
            }

            return false;
        }
    }
}
