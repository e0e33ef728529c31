using Garvifen.CctalkLib;
using Interfaces.Device.Builders;
using Interfaces.Device.CoinAcceptor;

namespace DeviceManager.Builders
{
    /// <summary>
    /// Opens the CoinAcceptor on the COM port the search manager offers; the last port that answered is
    /// tried first on the next Open.
    /// </summary>
    public class CoinAcceptorBuilder : IComPortDeviceBuilder<ICoinAcceptor>
    {
        private readonly CoinAcceptor _device;
        private string _portName;

        public CoinAcceptorBuilder(ICoinAcceptor device)
        {
            _device = (CoinAcceptor)device;
        }

        public ICoinAcceptor Device => _device;

        public bool IsBusy => false;

        public bool Open(bool needPing) => _portName != null && _device.Open(_portName);

        public bool Open(string portName, bool needPing)
        {
            if (!_device.Open(portName))
                return false;

            _portName = portName;
            return true;
        }
    }
}
