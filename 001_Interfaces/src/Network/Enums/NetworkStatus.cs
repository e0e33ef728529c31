namespace Interfaces.Network.Enums
{
    /// <summary>
    /// Обратить внимание: при изменение значений перечисления, необходимо внести соответсвующие
    /// изменение в метод, осуществляющий преобразование значений доступности данного интерфейса
    /// в значения перечисления
    /// </summary>
    public enum NetworkStatus
    {
        /// <summary>
        /// Интерфейс неинициализирован
        /// </summary>
        Invalid,
        /// <summary>
        /// Ошибка открытия порта
        /// </summary>
        PortError,
        /// <summary>
        /// Модем подключен к порту, интернета нет
        /// </summary>
        ConnectionError,
        /// <summary>
        /// Отключен
        /// </summary>
        Disconnected,
        /// <summary>
        /// Интернет подключен
        /// </summary>
        Active,
        /// <summary>
        /// Интернет подключен (то же, что Active)
        /// </summary>
        Connected = Active,
        /// <summary>
        /// Состояние не определено (то же, что Invalid)
        /// </summary>
        Unknown = Invalid
    }
}
