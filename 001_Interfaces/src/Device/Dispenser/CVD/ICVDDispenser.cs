namespace Interfaces.Device.Dispenser.CVD
{
    /// <summary>
    /// CVD card dispenser.
    /// </summary>
    public interface ICVDDispenser : IDevice
    {
        /// <summary>
        /// Cards are loaded.
        /// </summary>
        bool Filled { get; }

        /// <summary>
        /// Hands out one card.
        /// </summary>
        bool Release();
    }
}
