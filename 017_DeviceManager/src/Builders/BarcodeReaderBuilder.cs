using BarcodeReader.Newland;
using Interfaces.Device.Builders;
using Interfaces.BarcodeReader;

namespace DeviceManager.Builders
{
    /// <summary>
    /// The NewlandReader finds its device itself (Search); Open tells whether it is connected.
    /// </summary>
    public class BarcodeReaderBuilder : IAutoSearchDeviceBuilder<IBarcodeReader>
    {
        private readonly NewlandReader _device;

        public BarcodeReaderBuilder(IBarcodeReader device)
        {
            _device = (NewlandReader)device;
        }

        public IBarcodeReader Device => _device;

        public bool IsBusy => false;

        public bool Open(bool needPing) => _device.IsInitialized;

        public bool Search() => _device.Search();
    }
}
