using System;

namespace Interfaces.Device
{
    /// <summary>
    /// Finds a device of type TDevice on the ports and keeps it open for its users.
    /// </summary>
    public interface IDeviceSearchManager<out TDevice> : IDisposable where TDevice : IDevice
    {
        TDevice Device { get; }

        bool IsBusy { get; }

        /// <summary>
        /// Opens the device found before; needPing also checks that it answers.
        /// </summary>
        bool Open(bool needPing);

        void Close();

        /// <summary>
        /// Looks for the device on every port; true when found.
        /// </summary>
        bool Search();

        /// <summary>
        /// Checks the opened device and records it among the kiosk's devices.
        /// </summary>
        void CheckDevice();
    }
}
