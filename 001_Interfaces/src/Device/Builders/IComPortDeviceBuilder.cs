namespace Interfaces.Device.Builders
{
    /// <summary>
    /// Builder of a device reached through a COM port, tried port by port.
    /// </summary>
    public interface IComPortDeviceBuilder<out TDevice> : IDeviceBuilder<TDevice> where TDevice : IDevice
    {
    }
}
