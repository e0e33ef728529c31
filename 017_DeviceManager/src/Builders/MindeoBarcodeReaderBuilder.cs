using BarcodeReader.Mindeo;
using Interfaces.BarcodeReader;

namespace DeviceManager.Builders
{
    /// <summary>
    /// Opens the Mindeo barcode reader on the COM port the search manager offers.
    /// </summary>
    public class MindeoBarcodeReaderBuilder : ComPortDeviceBuilder<IMindeoBarcodeReader>
    {
        public MindeoBarcodeReaderBuilder(IMindeoBarcodeReader device) : base(device, ((MindeoBarcodeReader)device).Open)
        {
        }
    }
}
