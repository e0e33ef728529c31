namespace Interfaces.BarcodeReader.Enums
{
    /// <summary>
    /// How the barcode reader lights the code: HardwareSensor switches the light on when its
    /// sensor sees something to read.
    /// </summary>
    public enum Illumination
    {
        HardwareSensor
    }
}
