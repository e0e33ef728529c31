using System.Collections.Generic;
using System.Net.NetworkInformation;
using Interfaces.Network.Enums;

namespace Interfaces.Network
{
    /// <summary>
    /// Common contract for LAN and modem links; IsRasInterface separates Windows remote-access
    /// links from plain adapters.
    /// </summary>
    public interface INetworkInterface
    {
        bool IsRasInterface { get; }
        NetworkInterface PhysicalInterface { get; }

        string UnicastIP { get; }
        IEnumerable<string> DnsAdresses { get; }
        string GatewayIP { get; }

        NetworkStatus Status { get; }

        /// <summary>
        /// Kiosk-level kind (Lan, Modem or Undefined), distinct from the system
        /// NetworkInterfaceType below.
        /// </summary>
        InterfaceType Type { get; }

        string FullName { get; }

        string SerialNumber { get; }

        string Description { get; }

        string Info { get; }

        string Name { get; }

        string Balance { get; }

        string PhoneNumber { get; }

        int SignalQuality { get; }

        string LocationData { get; }

        // Всего данных за сессию при множественном соединении
        long CurrentTrafficUsage { get; }

        // Предоставлять информацию о трафике в реальном времени
        // (трафик в реальное времени будет отличаться от current).
        // Это относится только к активным соединениям, так как
        // CurrentTrafficUsage должен показывать данные с момента
        // последнего соединения
        bool ProvideRealtimeData { get; set; }

        string OperatorName { get; }

        /// <summary>
        /// Initialize and Uninitialize bracket use; Connect, Reconnect and Disconnect report
        /// success as a bool.
        /// </summary>
        void Initialize();
        void Uninitialize();
        bool Connect();
        bool Reconnect();
        bool Disconnect();
        bool DeviceIsPresent { get; }
        void OnDisconnected();
        void DoNotCloseConnection();

        /// <summary>
        /// Интерфейс в системе
        /// </summary>
        NetworkInterfaceType NetworkInterfaceType { get; }
    }
}
