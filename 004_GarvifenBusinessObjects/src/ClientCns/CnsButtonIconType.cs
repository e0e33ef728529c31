namespace Garvifen.BusinessObjects.ClientCns
{
    /// <summary>
    /// Тип иконки кнопки заявки на обратный звонок
    /// </summary>
    public enum CnsButtonIconType
    {
        /// <summary>
        /// Телефонная трубка
        /// </summary>
        Call = 0,
        /// <summary>
        /// Телефонная трубка перечеркнутая
        /// </summary>
        Callyourself = 1,
        /// <summary>
        /// Круглый значок телеграм
        /// </summary>
        Telegram = 2,
        CallYourself = Callyourself,
        SendCode = Telegram
    }
}
