namespace Interfaces.Device.Builders
{
    /// <summary>
    /// Makes the device objects of one kind for a search manager.
    /// </summary>
    public interface IDeviceBuilder<out TDevice> where TDevice : IDevice
    {
    }
}
