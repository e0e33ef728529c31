namespace Garvifen.BusinessObjects.Ad
{
    /// <summary>
    /// Места показа рекламной информации
    /// </summary>
    public enum AdPlace
    {
        /// <summary>
        /// Заставка
        /// </summary>
        Default = 0,
        /// <summary>
        /// Экран сообщения
        /// </summary>
        ScreenSaver = 1,
        /// <summary>
        /// Ползущая строка
        /// </summary>
        CreepingLine = 2,
        /// <summary>
        /// Страница ввода реквизитов
        /// </summary>
        InputRequisitesPage = 3,
        /// <summary>
        /// Окно с сообщением об ошибке
        /// </summary>
        ValidationWindow = 4,
        /// <summary>
        /// Окно выбора счета
        /// </summary>
        SummaryPagePopup = 5,
        /// <summary>
        /// Окно с аварийным экраном
        /// </summary>
        EmergencyScreen = 6,
        /// <summary>
        /// Окно "Вы еще здесь?"
        /// </summary>
        AreYouHereWindow = 7,
        /// <summary>
        /// Окно SummaryPage - инструкция в верхней части
        /// </summary>
        SummaryPageTop = 8,
        /// <summary>
        /// Окно Touch_Receive_Money - информация о приеме наличных с права от купюрника
        /// </summary>
        MoneyReceivePopUp = 9,
        /// <summary>
        /// Окно SummaryPage - инструкция в правой части
        /// </summary>
        SummaryPageRight = 10,
        /// <summary>
        /// Окно OneServiceAmountEnterNumpud - инструкция в правой части
        /// </summary>
        OneServiceAmountEnterNumpud = 11,
        /// <summary>
        /// Рок страница для ввода IBAN
        /// </summary>
        IbanPage = 12,
        // Клиентская оплата

        /// <summary>
        /// Ввод телефона
        /// </summary>
        PhoneEnter = 13,
        /// <summary>
        /// Карта успешно привязана, вверху окна
        /// </summary>
        CardLinkedSuccessfullyTop = 14,
        /// <summary>
        /// Карта успешно привязана, QR код
        /// </summary>
        CardLinkedSuccessfullyQr = 15,
        Undefined = -1,
        PopupWelcome = 16,
        Cash = 17,
        Payment = 18,
        ClientService = 19,
        ClientServiceList = 20,
        AdvertOnWaitInformation = 21,
        OP223_PayInfo = 22
    }
}
