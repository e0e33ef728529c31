namespace Garvifen.BusinessObjects.Payments
{
    /// <summary>
    /// A receipt to send to the client after a payment (PAYMENT_NOTIFICATION row).
    /// </summary>
    public class PaymentNotification
    {
        public long PayId { get; set; }

        public NotificationType NotifyBy { get; set; }

        public NotificationContentType ContentType { get; set; }

        public string Recipient { get; set; }

        public long? BathchId { get; set; }
    }
}
