using System.Linq;
using Garvifen.BusinessObjects.Devices;
using Garvifen.BusinessObjects.Payments;
using Interfaces.Device.Builders;
using Interfaces.PosTerminal;
using PosTerminal;
using SettingsConfig;

namespace DeviceManager.Builders
{
    /// <summary>
    /// Makes the POS terminal of the type that DeviceSettings.PosType names (VeriFone through the AxECR98
    /// component, the others through the Ingenico library) and opens it over Ethernet at PosIpAddress:PosPort,
    /// or on the serial port where it was found.
    /// </summary>
    public class PosTerminalBuilder : IComPortDeviceBuilder<IPosTerminal>
    {
        private readonly SettingsManager _settingsManager;
        private readonly object _locker = new object();
        private IPosTerminal _device;
        private string _posType;
        private byte? _comPortNumber;

        public PosTerminalBuilder(SettingsManager settingsManager)
        {
            _settingsManager = settingsManager;
        }

        public IPosTerminal Device
        {
            get
            {
                lock (_locker)
                {
                    // A type changed in the service menu takes effect at the next search or open.
                    if (_device == null || _posType != Settings.PosType)
                    {
                        _device?.Dispose();
                        _posType = Settings.PosType;
                        _device = new PosTerminal.PosTerminal(_settingsManager, CreatePosDevice());
                    }

                    return _device;
                }
            }
        }

        public bool IsBusy => Device.IsBusy;

        private bool UseEthernet => Settings.PosConnectionType == ConnectionType.Ethernet.ToString();

        private SettingsConfig.Sections.DeviceSettings Settings => _settingsManager.Settings.DeviceSettings;

        public bool Open(bool needPing)
        {
            if (UseEthernet)
                return Device.Open(Settings.PosIpAddress, Settings.PosPort, needPing);

            return _comPortNumber.HasValue && Device.Open(_comPortNumber.Value, needPing);
        }

        public bool Open(string portName, bool needPing)
        {
            if (UseEthernet)
                return Open(needPing);

            // "COM3" -> 3
            var digits = new string((portName ?? string.Empty).Where(char.IsDigit).ToArray());
            if (!byte.TryParse(digits, out var portNumber) || !Device.Open(portNumber, needPing))
                return false;

            _comPortNumber = portNumber;
            return true;
        }

        private IPosDevice CreatePosDevice()
        {
            if (Settings.PosType == PaymentMethod.POSTerminalVeriFone.ToString())
                return new PosVerifone();

            return new PosIngenico();
        }
    }
}
