namespace Garvifen.BusinessObjects
{
    /// <summary>
    /// Коллекция константных значений UID для QR кодов
    /// </summary>
    public static class QrUids
    {
        /// <summary>
        /// qr LinkToReceipeCityApp
        /// </summary>
        public const int ReceiptSavedCityQR = 3063;
    }
}
