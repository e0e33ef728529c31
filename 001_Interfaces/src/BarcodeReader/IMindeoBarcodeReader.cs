namespace Interfaces.BarcodeReader
{
    /// <summary>
    /// The Mindeo scanner, found on a COM port.
    /// </summary>
    public interface IMindeoBarcodeReader : IBarcodeReader
    {
    }
}
