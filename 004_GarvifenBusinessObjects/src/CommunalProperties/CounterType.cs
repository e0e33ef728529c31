namespace Garvifen.BusinessObjects.CommunalProperties
{
    /// <summary>
    /// Тип счетчика
    /// </summary>
    public enum CounterType
    {
        /// <summary>
        /// Не указано
        /// </summary>
        None = 0,
        /// <summary>
        /// Холодная вода
        /// </summary>
        ColdWaterCounter = 1,

        /// <summary>
        /// Горячая вода
        /// </summary>
        HotWaterCounter = 2,

        /// <summary>
        /// Электричество в дневное время
        /// </summary>
        ElectricСounterDay = 3,

        /// <summary>
        /// Электричество в ночное время
        /// </summary>
        ElectricСounterNight = 4
    }
}
