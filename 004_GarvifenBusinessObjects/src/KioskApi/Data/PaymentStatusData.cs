/*
 * A payment status string and whether the payment was found.
 */
namespace Garvifen.BusinessObjects.KioskApi.Data
{
    public class PaymentStatusData
    {
        public string Status { get;  set; }
        public bool Found { get; set; }
    }
}
