using Garvifen.BusinessObjects;

namespace BarCodeDesigner
{
    /// <summary>
    /// Flat barcode: the cassette id in base 36, the same text the default check prints.
    /// No cassette gives an empty barcode.
    /// </summary>
    public class NorviliaFlatBarCodeDesigner : IBarCodeDesigner
    {
        public string MakeBarCode(Cassette cassette)
        {
            return cassette == null ? string.Empty : DispatcherCommon.EncodeToBase36(cassette.CassetteID);
        }
    }
}
