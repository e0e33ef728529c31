/*
 * String keys for UDIS text lookups. Being const, each value is copied into callers at compile
 * time, so changing one needs every referencing assembly rebuilt.
 */
namespace Garvifen.BusinessObjects.DataKeys
{
    public static class UdisKeys
    {
        public const string GreenHeader = "green_header";

        public const string SubHeader = "sub_header";

        public const string PaymentDetailsDisplayerHeader = "payment_details_displayer_header";

        /// <summary>
        /// Заголовок для пуша с gif
        /// </summary>
        public const string MonoPushGifHeader = "MonoPushGifHeader";
    }
}
