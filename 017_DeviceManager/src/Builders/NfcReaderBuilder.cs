using CardReader.NfcBankCardReader;
using Interfaces.Device.Readers.Nfc;

namespace DeviceManager.Builders
{
    /// <summary>
    /// The NFC reader finds its device itself (Search); Open tells whether it is connected.
    /// </summary>
    public class NfcReaderBuilder : AutoSearchDeviceBuilder<INfcReader>
    {
        public NfcReaderBuilder(INfcReader device) : base(device, ((NfcReader)device).Search)
        {
        }
    }
}
