namespace Garvifen.BusinessObjects.Ad
{
    /// <summary>
    /// Numbering starts at 1, so default(AdType) is not a named member. The numbers do not match
    /// AdPlace: EmergencyScreen is 7 here and 6 there, so convert by name, not by cast.
    /// </summary>
    public enum AdType
    {
        /// <summary>
        /// Заставка
        /// </summary>
        ScreenSaver = 1,
        /// <summary>
        /// Ползущая строка
        /// </summary>
        CreepingLine = 2,
        /// <summary>
        /// Сбор параметров
        /// </summary>
        InputParameters = 3,
        /// <summary>
        /// Квитанция 
        /// </summary>
        Receipt = 4,
        /// <summary>
        /// Страница с сообщением об ошибке
        /// </summary>
        ValidationWaiting = 5,
        /// <summary>
        /// Страница с дополнительной информацие
        /// </summary>
        Banner = 6,
        /// <summary>
        /// Аварийный экран
        /// </summary>
        EmergencyScreen = 7,
        /// <summary>
        /// "Вы здесь?"
        /// </summary>
        AreYouHere = 8,
        /// <summary>
        /// Окно Touch_Receive_Money
        /// </summary>
        MoneyReceivePopUp = 9
    }
}
