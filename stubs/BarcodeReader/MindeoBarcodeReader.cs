// Plain stand-in for the Mindeo barcode scanner driver (COM port): no scanner can be had here.
using Interfaces.BarcodeReader;

namespace BarcodeReader.Mindeo
{
    public class MindeoBarcodeReader : StandInBarcodeReader, IMindeoBarcodeReader
    {
    }
}
