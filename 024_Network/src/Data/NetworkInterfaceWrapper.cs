using System;
using Interfaces.Network;

namespace Network.Data
{
    /// <summary>
    /// Holds an interface with its priority (a lower number comes first) and whether it is the
    /// active link. TrafficUsage adds the traffic of past sessions to the current session's.
    /// </summary>
    public class NetworkInterfaceWrapper : INetworkInterfaceWrapper
    {
        private long _closedSessionsTraffic;

        public NetworkInterfaceWrapper(INetworkInterface networkInterface)
        {
            Interface = networkInterface;
        }

        public INetworkInterface Interface { get; }
        public int Priority { get; set; }
        public bool IsConnected { get; set; }

        public long TrafficUsage => _closedSessionsTraffic + Interface.CurrentTrafficUsage;

        public bool Connect()
        {
            return Interface.Connect();
        }

        public bool Disconnect()
        {
            // A RAS session's counter restarts with the next connection, so its traffic is kept.
            if (Interface.IsRasInterface)
                _closedSessionsTraffic += Interface.CurrentTrafficUsage;
            IsConnected = false;
            return Interface.Disconnect();
        }

        public int CompareTo(INetworkInterfaceWrapper other)
        {
            return other == null ? -1 : Priority.CompareTo(other.Priority);
        }

        public override string ToString()
        {
            return string.Format("{0} (priority {1})", Interface, Priority);
        }
    }
}
