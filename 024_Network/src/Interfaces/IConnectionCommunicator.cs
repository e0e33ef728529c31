using Network.Data;

namespace Network.Interfaces
{
    /// <summary>
    /// What the network interfaces read back from the connection manager that owns them.
    /// </summary>
    public interface IConnectionCommunicator
    {
        WindowsRoute[] InitialRoutes { get; }

        bool IsConfiguredManually { get; }

        DotRas.RasPhoneBook PhoneBook { get; }

        SettingsConfig.PPPSettings.GprsSetting GetGPRSSettings(string mcc, string mnc);

        void OnModemDisconnected();
    }
}
