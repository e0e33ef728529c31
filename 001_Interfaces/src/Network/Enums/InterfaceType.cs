namespace Interfaces.Network.Enums
{
    /// <summary>
    /// Undefined comes first and is the zero value, so an unset field reads as Undefined.
    /// </summary>
    public enum InterfaceType
    {
        /// <summary>
        /// Неопредленный тип (если конструктор интерфейса не смог найти совпадений между настройкой и списком доступных интерфейсов)
        /// </summary>
        Undefined,
        /// <summary>
        /// Проводная сеть
        /// </summary>
        Lan,
        LAN = Lan,
        Network = Lan,
        /// <summary>
        /// Беспроводная сеть
        /// </summary>
        Modem,
        Wireless = Modem
    }
}
