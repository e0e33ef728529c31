// Plain stand-in for the Newland barcode scanner driver (auto-search): no scanner can be had here.
namespace BarcodeReader.Newland
{
    public class NewlandReader : StandInBarcodeReader
    {
    }
}
