namespace Dispatcher.Handlers
{
    /// <summary>
    /// Handler of the barcode scanner that UIDispatcher keeps a slot for. The scanner's reads are
    /// taken by the pages that ask for them (IBarcodeReader.BarcodeRead), so it holds nothing yet.
    /// </summary>
    public class BarcodeScannerHandler
    {
    }
}
