namespace Interfaces.Device.Builders
{
    /// <summary>
    /// Makes the device objects of one kind for a search manager.
    /// </summary>
    public interface IDeviceBuilder<out TDevice> where TDevice : IDevice
    {
        /// <summary>
        /// The one device object of this kind that the search manager hands to its users.
        /// </summary>
        TDevice Device { get; }

        /// <summary>
        /// True while the device runs an operation.
        /// </summary>
        bool IsBusy { get; }

        /// <summary>
        /// Opens the device where the settings or the last search put it; needPing also checks that it answers.
        /// </summary>
        bool Open(bool needPing);
    }
}
