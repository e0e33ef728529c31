namespace Interfaces.Device.Builders
{
    /// <summary>
    /// Builder of a device that finds itself (USB, library search) without a given port.
    /// </summary>
    public interface IAutoSearchDeviceBuilder<out TDevice> : IDeviceBuilder<TDevice> where TDevice : IDevice
    {
        /// <summary>
        /// Looks for the device by itself and opens it; true when found.
        /// </summary>
        bool Search();
    }
}
