namespace Interfaces.PosTerminal.Enums
{
    /// <summary>
    /// Коды ситуационных сообщений
    /// </summary>
    public enum PosOperationStatus
    {
        
        /// <summary>
        /// Нет ситуационного условия
        /// </summary>
        None = 0,

        /// <summary>
        /// Считана карта с магнитной полосой
        /// </summary>	
        CardWasRead = 1,

        /// <summary>
        /// Считана смарт-карта 
        /// </summary>
        UsedAChipCard = 2,

        /// <summary>
        /// Соединение с хостом
        /// </summary>
        AuthorizationInProgress = 3,

        /// <summary>
        /// Меню отчетов
        /// </summary>
        WaitingForCashierAction = 4,

        /// <summary>
        /// Распечатка чека
        /// </summary>
        PrintingReceipt = 5,

        /// <summary>
        /// Запрашивается PIN
        /// </summary>
        PinEntryIsNeeded = 6,

        /// <summary>
        /// Карта извлечена из ридера
        /// </summary>
        CardWasRemoved = 7,

        /// <summary>
        /// Смарт-карта содержит несколько приложений
        /// </summary>
        EMVmultiAids = 8,

        /// <summary>
        /// Открытие CMG сессии посредством APIEventStart
        /// </summary>
        WaitingForCard = 9,

        /// <summary>
        /// Идёт обработка карты(сессии)
        /// </summary>
        InProgress = 10,

        /// <summary>
        /// Транзакция без ошибок
        /// </summary>
        CorrectTransaction = 11,

        /// <summary>
        /// Запуск режима ввода PIN-кода
        /// </summary>
        PinInputWaitKey = 12,

        /// <summary>
        /// Нажата кнопка BackSpace в PIN Input mode
        /// </summary>
        PinInputBackspacePressed = 13,

        /// <summary>
        ///  Нажата кнопка цифровой клавиатуры в PIN input mode
        /// </summary>
        PinInputKeyPressed = 14,

        /// <summary>
        /// Транзакция одобрена и ждет проверки перед подтверждением (pre-confirm)
        /// </summary>
        ReadyToPreConfirm = 15,

        /// <summary>
        /// Операция не начата (терминал ожидает)
        /// </summary>
        Idle = 16,

        /// <summary>
        /// Операция готовится к запуску
        /// </summary>
        BeforeStart = 17,

        /// <summary>
        /// Терминал завершил операцию, результат обрабатывается
        /// </summary>
        AfterComplete = 18
    }
}
