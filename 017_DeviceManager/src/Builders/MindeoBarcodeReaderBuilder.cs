using BarcodeReader.Mindeo;
using Interfaces.Device.Builders;
using Interfaces.BarcodeReader;

namespace DeviceManager.Builders
{
    /// <summary>
    /// Opens the MindeoBarcodeReader on the COM port the search manager offers; the last port that answered is
    /// tried first on the next Open.
    /// </summary>
    public class MindeoBarcodeReaderBuilder : IComPortDeviceBuilder<IMindeoBarcodeReader>
    {
        private readonly MindeoBarcodeReader _device;
        private string _portName;

        public MindeoBarcodeReaderBuilder(IMindeoBarcodeReader device)
        {
            _device = (MindeoBarcodeReader)device;
        }

        public IMindeoBarcodeReader Device => _device;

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
