namespace Interfaces
{
    /// <summary>
    /// Watches the free space on the terminal's disk.
    /// </summary>
    public interface IFreeSpaceWatcher
    {
        /// <summary>
        /// The last free space measured is below MinimumLimit.
        /// </summary>
        bool HasError { get; }

        /// <summary>
        /// Free space at the last check, in bytes.
        /// </summary>
        long LastFreeSpace { get; }

        /// <summary>
        /// Least free space the terminal works with, in bytes.
        /// </summary>
        long MinimumLimit { get; }
    }
}
