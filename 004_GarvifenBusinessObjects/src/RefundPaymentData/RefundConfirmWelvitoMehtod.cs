namespace Garvifen.BusinessObjects.RefundPaymentData
{
    /// <summary>
    /// How the client confirms a refund.
    /// </summary>
    public enum RefundConfirmWelvitoMehtod
    {
        QrWelvitoSmsAndCallCode,
        QrWelvitoCallRefcode,
        QrWelvitoTelegramCode
    }
}
