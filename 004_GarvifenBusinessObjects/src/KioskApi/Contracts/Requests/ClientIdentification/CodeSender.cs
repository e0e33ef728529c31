namespace Garvifen.BusinessObjects.KioskApi.Contracts.Requests.ClientIdentification
{
    /// <summary>
    /// Канал, через который клиенту отправлен код подтверждения.
    /// </summary>
    public enum CodeSender
    {
        sms = 0,
        telegram = 1,
        viber = 2,
        SenderTelegram = telegram
    }
}
