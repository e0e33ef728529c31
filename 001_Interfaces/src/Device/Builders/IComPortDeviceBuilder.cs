namespace Interfaces.Device.Builders
{
    /// <summary>
    /// Builder of a device reached through a COM port, tried port by port.
    /// </summary>
    public interface IComPortDeviceBuilder<out TDevice> : IDeviceBuilder<TDevice> where TDevice : IDevice
    {
        /// <summary>
        /// Opens the device on the given port ("COM3"); on success that port is kept for later opens.
        /// </summary>
        bool Open(string portName, bool needPing);
    }
}
