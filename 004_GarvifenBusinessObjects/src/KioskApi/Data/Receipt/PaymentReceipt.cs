/*
 * Receipt text for one payment; AllowPrint defaults to true unless cleared.
 */
namespace Garvifen.BusinessObjects.KioskApi.Data.Receipt
{
    public class PaymentReceipt
    {
        public bool AllowPrint { get; set; } = true;
        public long PayId { get; set; }
        public string Receipt { get; set; }
    }
}
