/*
 * Wraps one wired or wireless adapter of the machine as an INetworkInterface, looked up by its
 * adapter description. Each getter goes through PhysicalInterface, which re-queries the system
 * adapters when the cached one is missing or looks stale. Any getter that catches an exception
 * clears the cache, so the next call starts a fresh lookup. The gateway lookup can fall back to
 * routes from the provider given to SetDataProvider, and Wi-Fi details come from WifiSignalReader.
 * Connect, Disconnect and Reconnect take no action; they only report the current status.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using log4net;
using Network.Data;
using Network.Interfaces;
using Network.Tools;
using Interfaces.Network;
using Interfaces.Network.Enums;
using NetworkInterfaceType = System.Net.NetworkInformation.NetworkInterfaceType;
using System.Net.Sockets;

namespace Network.NetworkInterfaces
{
    public class LanInterface : INetworkInterface
    {
        private static readonly ILog Logger = LogManager.GetLogger("LanInterface");
        
        private IConnectionCommunicator dataProvider;
        private NetworkInterface _networkInterface;
        private bool _doNotCloseConnection;

        /// <summary>
        /// Only the description is kept from the argument; the live adapter is found again by
        /// matching that description, and stays null if no adapter matches.
        /// </summary>
        public LanInterface(NetworkInterface netInterface)
        {
            Name = netInterface.Description;
            // Cached adapter read through PhysicalInterface; may be null.
            _networkInterface = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(o => o.Description == Name);
        }

        private string _operatorName;

        #region public Members
        public InterfaceType Type
        {
            get { return InterfaceType.Network; }
        }

        public NetworkInterfaceType NetworkInterfaceType
        {
            get { return _networkInterface?.NetworkInterfaceType ?? NetworkInterfaceType.Unknown; }
        }

        public string FullName
        {
            get
            {
                try
                {
                    var netInface = PhysicalInterface;
                    if (netInface == null)
                    {
                        return string.Empty;
                    }
                    return netInface.Description;
                }
                catch (Exception)
                {
                    // Clearing the cache makes the next PhysicalInterface call search the adapter
                    // list again; the same pattern follows every catch in this class.
                    _networkInterface = null;
                }
                return string.Empty;
            }
        }

        public string SerialNumber
        {
            get
            {
                try
                {
                    var netInface = PhysicalInterface;
                    if (netInface == null)
                    {
                        return string.Empty;
                    }
                    return netInface.Id;
                }
                catch (Exception)
                {
                    _networkInterface = null;
                }
                return string.Empty;
            }
        }

        public string Description
        {
            get
            {
                try
                {
                    var netInface = PhysicalInterface;
                    if (netInface == null)
                    {
                        return string.Empty;
                    }
                    return string.Format("{0} speed {1}", netInface.Name, netInface.Speed);
                }
                catch (Exception)
                {
                    _networkInterface = null;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Example: a Wi-Fi adapter on network "Home" at 80% that is up gives "Name (Home 80%)
        /// [Connected]", while a wired adapter gives "Name  [Connected]" with an empty middle part.
        /// </summary>
        public string Info
        {
            get
            {
                return string.Format("{0} {1} [{2}]",
                    Name,
                    string.IsNullOrEmpty(OperatorName) ? string.Empty : string.Format("({0} {1}%)", OperatorName, SignalQuality),
                    Status
                );
            }
        }

        public string Name { get; private set; }

        public bool IsRasInterface
        {
            get { return false; }
        }

        public NetworkInterface PhysicalInterface
        {
            // The search matches on the description again, and returns null when no adapter has
            // it.
            get
            {
                // Since && binds tighter than ||, the lookup reruns when there is no cached
                // adapter, or when it is up but holds no DHCP-assigned unicast address.
                if (_networkInterface == null || !_networkInterface.GetIPProperties().UnicastAddresses.Any(x => x.PrefixOrigin == PrefixOrigin.Dhcp) && _networkInterface.OperationalStatus == OperationalStatus.Up)
                {
					_networkInterface = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(o => o.Description == Name);
                }
                return _networkInterface;
            }
        }

        public string UnicastIP
        {
            get
            {
                try
                {
                    var netInface = PhysicalInterface;
                    if (netInface == null)
                    {
                        return string.Empty;
                    }
                    // Only the first IPv4 unicast address is returned; an adapter with only IPv6
                    // addresses gives an empty string.
                    var ip = netInface.GetIPProperties().UnicastAddresses.FirstOrDefault(o => o.Address.AddressFamily == AddressFamily.InterNetwork);
                    if (ip != null)
                        return ip.Address.ToString();
                }
                catch (Exception)
                {
                    _networkInterface = null;
                }
                return string.Empty;
            }
        }

        public string GatewayIP
        {
            get
            {
                var res = string.Empty;
                try
                {
                    var netInface = PhysicalInterface;
                    if (netInface == null)
                    {
                        return string.Empty;
                    }
                    var ip = netInface.GetIPProperties().GatewayAddresses.FirstOrDefault(o => o.Address.AddressFamily == AddressFamily.InterNetwork);
                    if (ip != null)
                        res = ip.Address.ToString();
                    if (string.Equals(res, IPAddress.Any.ToString()))
                    {
                        var currentRoute = dataProvider.InitialRoutes.FirstOrDefault(o => o.Interface != null && o.Interface.ToString(CultureInfo.InvariantCulture) == UnicastIP);
                        if (currentRoute != null)
                        {
                            // For an on-link route the adapter's own address is returned as the
                            // gateway.
                            return currentRoute.IsOnLinkGateway ? currentRoute.Interface : currentRoute.Gateway;
                        }
                        else
                        {
                            var octets = UnicastIP.Split(new[] {'.'}, StringSplitOptions.RemoveEmptyEntries);
                            if (octets.Length == 4)
                                res = string.Format("{0}.{1}.{2}.1", octets[0], octets[1], octets[2]);
                        }
                    }
                }
                catch (Exception)
                {
                    _networkInterface = null;
                }
                return res;
            }
        }

        public IEnumerable<string> DnsAdresses
        {
            get
            {
                try
                {
                    var netInface = PhysicalInterface;
                    // Returns null, not an empty sequence, when there is no adapter or the lookup
                    // fails, so callers must check for null.
                    return netInface?.GetIPProperties()?.DnsAddresses.Select(r => r.ToString());
                }
                catch (Exception)
                {
                    _networkInterface = null;
                }
                return null;
            }
        }

        public NetworkStatus Status
        {
            get
            {
                try
                {
                    var netInface = PhysicalInterface;
                    // Only Up and Down are mapped; any other state, such as Testing or Dormant,
                    // and a missing adapter give Unknown.
                    if (netInface != null)
                        switch (netInface.OperationalStatus)
                        {
                            case OperationalStatus.Up:
                                return NetworkStatus.Connected;
                            case OperationalStatus.Down:
                                return NetworkStatus.Disconnected;
                        }
                }
                catch (Exception)
                {
                    _networkInterface = null;
                }
                return NetworkStatus.Unknown;
            }
        }

        public string Balance
        {
            get { return string.Empty; }
        }

        public string PhoneNumber
        {
            get { return string.Empty; }
        }

        public int SignalQuality
        {
            get
            {
                // Reading the quality also refreshes OperatorName with the current SSID, as a side
                // effect. A wired adapter, or a failed Wi-Fi read, reports 100.
                if (NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                {
                    var s = GetWifidetails();
                    OperatorName = s?.SSID;
                    return s?.SignalQuality ?? 100;
                }
                return 100;
            }
        }

        public string OperatorName
        {
            get
            {
                // The SSID is fetched only while none is stored; after that the stored value is
                // returned until SignalQuality replaces it.
                if (NetworkInterfaceType == NetworkInterfaceType.Wireless80211 && string.IsNullOrEmpty(_operatorName))
                {
                    var s = GetWifidetails();
                    OperatorName = s?.SSID;
                }
                return _operatorName;
            }

            private set
            {
                if (_operatorName == value)
                {
                    return;
                }
                _operatorName = value;
            }
        }

        public string LocationData
        {
            get { return string.Empty; }
        }

        internal void SetDataProvider(IConnectionCommunicator provider)
        {
            this.dataProvider = provider;
        }

        public void Initialize()
        {
        }

        public void Uninitialize()
        {
        }

        /// <summary>
        /// Does not bring the adapter up; returns true only if it is already up.
        /// </summary>
        public bool Connect()
        {
            return Status == NetworkStatus.Connected;
        }

        public bool Reconnect()
        {
            // Short-circuits: Connect runs only when Disconnect reported Disconnected. Each call
            // reads Status afresh.
            return Disconnect() && Connect();
        }

        public bool Disconnect()
        {
            return Status == NetworkStatus.Disconnected;
        }

        public bool DeviceIsPresent
        {
            get { return PhysicalInterface != null; }
        }

        public void OnDisconnected()
        {
        }

        public bool Reset()
        {
            return true;
        }

        public long CurrentTrafficUsage
        {
            get
            {
                try
                {
                    var netInface = PhysicalInterface;
                    if (netInface != null)
                    {
                        // Counts total IPv4 bytes since the adapter started, for example 1,000
                        // received plus 500 sent gives 1,500. Returns 0 when no adapter is found
                        // or the read fails.
                        var statistics = netInface.GetIPv4Statistics();
                        return statistics.BytesReceived + statistics.BytesSent;
                    }
                }
                catch (Exception exc)
                {
                    _networkInterface = null;
                    Logger.Error(exc.Message, exc);
                }
                return 0;
            }
        }

        public bool ProvideRealtimeData { get; set; }

        public override string ToString()
        {
            return string.Format("{0}:{1}", Name, Status);
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires the exact same runtime type, so a subclass instance never equals a
            // LanInterface.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((LanInterface)obj);
        }

        protected bool Equals(LanInterface other)
        {
            // GetHashCode uses only the name. That stays consistent, since equal objects share
            // a name.
            return Equals(dataProvider, other.dataProvider) && string.Equals(Name, other.Name);
        }

        public override int GetHashCode()
        {
            return Name?.GetHashCode() ?? 0;
        }
        #endregion

        public void DoNotCloseConnection()
        {
            _doNotCloseConnection = true;
        }

        /// <summary>
        /// Uses the cached field rather than PhysicalInterface, so no re-lookup happens here. Any
        /// failure, including a null field, is swallowed and gives null.
        /// </summary>
        private WifiDetails GetWifidetails()
        {
            try
            {
                return WifiSignalReader.GetSignalStrength(_networkInterface.Description);
            }
            catch
            {
            }
            return null;
        }

    }
}
