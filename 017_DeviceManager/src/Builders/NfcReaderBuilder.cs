using CardReader.NfcBankCardReader;
using Interfaces.Device.Builders;
using Interfaces.Device.Readers.Nfc;

namespace DeviceManager.Builders
{
    /// <summary>
    /// The NfcReader finds its device itself (Search); Open tells whether it is connected.
    /// </summary>
    public class NfcReaderBuilder : IAutoSearchDeviceBuilder<INfcReader>
    {
        private readonly NfcReader _device;

        public NfcReaderBuilder(INfcReader device)
        {
            _device = (NfcReader)device;
        }

        public INfcReader Device => _device;

        public bool IsBusy => false;

        public bool Open(bool needPing) => _device.IsInitialized;

        public bool Search() => _device.Search();
    }
}
