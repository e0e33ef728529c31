namespace Garvifen.BusinessObjects.Payments
{
    /// <summary>
    /// How a payment notification reaches the client (PAYMENT_NOTIFICATION.notification_type).
    /// </summary>
    public enum NotificationType
    {
        Email,
        Sms
    }
}
