using Garvifen.BusinessObjects;

namespace BarCodeDesigner
{
    /// <summary>
    /// Makes the barcode text printed on the encashment check for a cassette.
    /// </summary>
    public interface IBarCodeDesigner
    {
        string MakeBarCode(Cassette cassette);
    }
}
