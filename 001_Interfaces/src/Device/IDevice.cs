namespace Interfaces.Device
{
    /// <summary>
    /// A peripheral that a search manager finds, opens and closes (POS terminal, card reader,
    /// coin acceptor, dispenser...).
    /// </summary>
    public interface IDevice
    {
        DeviceType DeviceType { get; }

        bool IsInitialized { get; }

        string GetModel();

        string GetSerial();

        void Close();
    }
}
