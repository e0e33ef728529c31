namespace Garvifen.BusinessObjects.Payments
{
    /// <summary>
    /// What a payment notification contains (PAYMENT_NOTIFICATION.content_type).
    /// </summary>
    public enum NotificationContentType
    {
        Basic,
        Payment
    }
}
