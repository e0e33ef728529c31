using BarcodeReader.Newland;
using Interfaces.BarcodeReader;

namespace DeviceManager.Builders
{
    /// <summary>
    /// The Newland barcode reader finds its device itself (Search); Open tells whether it is connected.
    /// </summary>
    public class BarcodeReaderBuilder : AutoSearchDeviceBuilder<IBarcodeReader>
    {
        public BarcodeReaderBuilder(IBarcodeReader device) : base(device, ((NewlandReader)device).Search)
        {
        }
    }
}
