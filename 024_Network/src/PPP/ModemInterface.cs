using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using DotRas;
using Garvifen.BusinessObjects.ATCommands;
using Interfaces.Network;
using Interfaces.Network.Enums;
using log4net;
using Microsoft.Win32;
using Network.Interfaces;
using SerialPortLib;

namespace Network.PPP
{
    /// <summary>
    /// A dial-up modem known to RAS. Its state is read from the active RAS connections; AT
    /// commands and USSD codes go over the serial port Windows lists the modem on, and the call
    /// is dialled through the phone-book entry that uses the modem.
    /// </summary>
    public class ModemInterface : IModemInterface
    {
        private static readonly ILog Logger = LogManager.GetLogger("ModemInterface");

        /// <summary>
        /// Windows' device class of modems: each modem's key names the port it is attached to.
        /// </summary>
        private const string ModemsKey = @"SYSTEM\CurrentControlSet\Control\Class\{4D36E96D-E325-11CE-BFC1-08002BE10318}";

        /// <summary>
        /// Seconds to wait for an answer when the command names no Timeout; USSD codes sent for
        /// the SIM information wait as long as the preset ones.
        /// </summary>
        private const int DefaultTimeout = 10, UssdTimeout = 20;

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
        public string Balance { get; private set; } = string.Empty;
        public string PhoneNumber { get; private set; } = string.Empty;

        /// <summary>
        /// Percent of the strongest signal the modem reports (AT+CSQ); 0 while unknown.
        /// </summary>
        public int SignalQuality { get; private set; }
        public string LocationData => string.Empty;

        public long CurrentTrafficUsage
        {
            get
            {
                var statistics = Connection?.GetLinkStatistics();
                return statistics == null ? 0 : statistics.BytesReceived + statistics.BytesTransmitted;
            }
        }

        public bool ProvideRealtimeData { get; set; }
        public string OperatorName { get; private set; } = string.Empty;
        public NetworkInterfaceType NetworkInterfaceType => NetworkInterfaceType.Ppp;
        public bool DeviceIsPresent => RasDevice.GetDevices().Any(o => IsDeviceEqual(o, Device));
        public string AttachedPort { get; private set; }
        public SerialPortIO WorkingPort { get; private set; }

        /// <summary>
        /// Finds the modem's port and reads the SIM information from it.
        /// </summary>
        public void Initialize()
        {
            try
            {
                AttachedPort = FindAttachedPort(Name);
                if (AttachedPort == null)
                {
                    Logger.WarnFormat("Модем {0}: порт не найден", Name);
                    return;
                }

                WorkingPort = new SerialPortIO(AttachedPort);
                RefreshSimInfo(out var info);
                Logger.InfoFormat("Модем {0} на порту {1}: {2}", Name, AttachedPort, info);
            }
            catch (Exception exception)
            {
                Logger.Error(exception.Message, exception);
            }
        }

        private static string FindAttachedPort(string modemName)
        {
            using (var modems = Registry.LocalMachine.OpenSubKey(ModemsKey))
            {
                foreach (var keyName in modems?.GetSubKeyNames() ?? new string[0])
                {
                    using (var modem = modems.OpenSubKey(keyName))
                    {
                        if (modemName == modem?.GetValue("FriendlyName") as string || modemName == modem?.GetValue("DriverDesc") as string)
                            return modem.GetValue("AttachedTo") as string;
                    }
                }
            }

            return null;
        }

        public void Uninitialize()
        {
            if (!_doNotCloseConnection)
                Disconnect();
            WorkingPort?.Dispose();
        }

        /// <summary>
        /// Dials the phone-book entry that uses this modem.
        /// </summary>
        public bool Connect()
        {
            if (Status == NetworkStatus.Connected)
                return true;

            try
            {
                using (var book = _dataProvider.PhoneBook)
                {
                    var entry = book.Entries.FirstOrDefault(o => IsDeviceEqual(o.Device, Device));
                    if (entry == null)
                    {
                        Logger.WarnFormat("Модем {0}: в телефонной книге {1} нет записи для него", Name, book.Path);
                        return false;
                    }

                    // RAS takes the modem's port for the call.
                    if (WorkingPort != null)
                        lock (WorkingPort)
                            WorkingPort.Close();

                    using (var dialer = new RasDialer { EntryName = entry.Name, PhoneBookPath = book.Path })
                        dialer.Dial();
                }
            }
            catch (Exception exception)
            {
                Logger.Error(string.Format("Модем {0}: дозвон не выполнен", Name), exception);
            }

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

        /// <summary>
        /// Sends the AT command, or the USSD code through AT+CUSD, and gathers the modem's lines
        /// until its final answer: OK (for a USSD code, the operator's +CUSD text) succeeds,
        /// ERROR fails, and so does silence for the command's Timeout.
        /// </summary>
        public bool SendCommand(ATCommandData commandData, out string result)
        {
            var port = WorkingPort;
            if (port == null)
            {
                result = "Модем " + Name + ": порт не определен";
                return false;
            }

            var ussd = !string.IsNullOrEmpty(commandData.USSDCode);
            var command = ussd ? string.Format("AT+CUSD=1,\"{0}\",15", commandData.USSDCode) : commandData.Command;
            var timeout = commandData.Timeout ?? DefaultTimeout;
            var end = DateTime.UtcNow.AddSeconds(timeout);
            var answer = new List<string>();
            lock (port)
            {
                if (!port.IsOpen)
                    port.Open();
                port.DiscardInBuffer();
                port.Write(command + "\r");
                try
                {
                    while (true)
                    {
                        port.ReadTimeout = Math.Max((int)(end - DateTime.UtcNow).TotalMilliseconds, 1);
                        var line = port.ReadLine().Trim();
                        // The modem may echo the command back.
                        if (line.Length == 0 || line == command)
                            continue;

                        answer.Add(line);
                        if (line == "ERROR" || line.StartsWith("+CME ERROR") || line.StartsWith("+CMS ERROR"))
                            break;
                        if (ussd ? line.StartsWith("+CUSD:") : line == "OK")
                        {
                            var text = Regex.Match(line, "\"(.*)\"");
                            result = ussd && text.Success ? text.Groups[1].Value : string.Join(Environment.NewLine, answer);
                            return true;
                        }
                    }
                }
                catch (TimeoutException)
                {
                    answer.Add(string.Format("Модем {0} не ответил за {1} с", Name, timeout));
                }
            }

            result = string.Join(Environment.NewLine, answer);
            return false;
        }

        /// <summary>
        /// Reads the operator from the SIM's IMSI (its MCC and MNC pick the gprs operator's
        /// settings), the signal, the balance and, where the modem settings ask for it, the phone
        /// number through the operator's USSD codes.
        /// </summary>
        public bool RefreshSimInfo(out string result)
        {
            if (!SendCommand(new ATCommandData { Command = "AT+CIMI" }, out result))
                return false;

            var imsi = Regex.Match(result, @"(\d{3})(\d{2})\d{10}");
            var operatorSettings = _dataProvider.GetGPRSSettings(imsi.Groups[1].Value, imsi.Groups[2].Value);
            OperatorName = operatorSettings?.Name ?? string.Empty;
            // AT+CSQ gives 0-31, or 99 when the signal is unknown.
            if (SendCommand(new ATCommandData { Command = "AT+CSQ" }, out var signal) &&
                int.TryParse(Regex.Match(signal, @"\+CSQ:\s*(\d+)").Groups[1].Value, out var rssi))
                SignalQuality = rssi == 99 ? 0 : rssi * 100 / 31;

            Balance = AskOperator(operatorSettings?.BalanceCommands);
            if (ConnectionManager.NetworkSettings.ModemSettings.NeedGetPhoneNumberFromOperator)
                PhoneNumber = Regex.Match(AskOperator(operatorSettings?.PhoneNumberCommands), @"\+?\d{9,}").Value;

            result = string.Format("оператор {0}, номер {1}, баланс {2}, сигнал {3}%", OperatorName, PhoneNumber, Balance, SignalQuality);
            return true;
        }

        /// <summary>
        /// The operator's answer to the first of the USSD codes (joined by '|') that gets one.
        /// </summary>
        private string AskOperator(string codes)
        {
            foreach (var code in (codes ?? string.Empty).Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (SendCommand(new ATCommandData { USSDCode = code, Timeout = UssdTimeout }, out var answer))
                    return answer;
            }

            return string.Empty;
        }

        public override string ToString()
        {
            return string.Format("{0}:{1}", Name, Status);
        }
    }
}
