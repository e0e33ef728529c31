using System;
using System.Linq;
using System.Net.NetworkInformation;
using DotRas;
using Garvifen.BusinessObjects.ATCommands;
using Interfaces.Network;
using Interfaces.Network.Enums;
using log4net;
using Network.Interfaces;
using SerialPortLib;

namespace Network.PPP
{
    /// <summary>
    /// A dial-up modem known to RAS. Its state is read from the active RAS connections; the AT
    /// command channel needs the modem's serial port, which RAS does not name here.
    /// </summary>
    public class ModemInterface : IModemInterface
    {
        private static readonly ILog Logger = LogManager.GetLogger("ModemInterface");
        private IConnectionCommunicator _dataProvider;
        private bool _doNotCloseConnection;

        public ModemInterface(RasDevice device)
        {
            Device = device;
        }

        public RasDevice Device { get; }

        public static bool IsDeviceEqual(RasDevice first, RasDevice second)
        {
            return first != null && second != null && first.DeviceType == second.DeviceType && first.Name == second.Name;
        }

        internal void SetDataProvider(IConnectionCommunicator provider)
        {
            _dataProvider = provider;
        }

        private RasConnection Connection =>
            RasConnection.GetActiveConnections().FirstOrDefault(o => IsDeviceEqual(o.Device, Device));

        public bool IsRasInterface => true;
        public NetworkInterface PhysicalInterface => null;
        public string UnicastIP => string.Empty;
        public System.Collections.Generic.IEnumerable<string> DnsAdresses => Enumerable.Empty<string>();
        public string GatewayIP => string.Empty;
        public NetworkStatus Status => Connection != null ? NetworkStatus.Connected : NetworkStatus.Disconnected;
        public InterfaceType Type => InterfaceType.Modem;
        public string FullName => Device.Name;
        public string SerialNumber => string.Empty;
        public string Description => Device.Name;
        public string Info => string.Format("{0} {1}", FullName, Status);
        public string Name => Device.Name;
        public string Balance => string.Empty;
        public string PhoneNumber => string.Empty;
        public int SignalQuality => 0;
        public string LocationData => string.Empty;
        public long CurrentTrafficUsage => 0;
        public bool ProvideRealtimeData { get; set; }
        public string OperatorName => string.Empty;
        public NetworkInterfaceType NetworkInterfaceType => NetworkInterfaceType.Ppp;
        public bool DeviceIsPresent => RasDevice.GetDevices().Any(o => IsDeviceEqual(o, Device));
        public string AttachedPort => null;
        public SerialPortIO WorkingPort => null;

        public void Initialize()
        {
        }

        public void Uninitialize()
        {
            if (!_doNotCloseConnection)
                Disconnect();
        }

        public bool Connect()
        {
            return Status == NetworkStatus.Connected;
        }

        public bool Reconnect()
        {
            return Disconnect() && Connect();
        }

        public bool Disconnect()
        {
            Connection?.HangUp(true);
            return Status == NetworkStatus.Disconnected;
        }

        public void OnDisconnected()
        {
            Logger.InfoFormat("Модем {0} отключен", Name);
        }

        public void DoNotCloseConnection()
        {
            _doNotCloseConnection = true;
        }

        public void SafeRunCommand(Action<IModemInterface> action)
        {
            try
            {
                action(this);
            }
            catch (Exception exception)
            {
                Logger.Error(exception.Message, exception);
            }
        }

        public bool SendCommand(ATCommandData commandData, out string result)
        {
            result = "Модем " + Name + ": порт не определен";
            return false;
        }

        public bool RefreshSimInfo(out string result)
        {
            return SendCommand(null, out result);
        }

        public override string ToString()
        {
            return string.Format("{0}:{1}", Name, Status);
        }
    }
}
