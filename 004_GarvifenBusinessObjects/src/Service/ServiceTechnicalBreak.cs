namespace Garvifen.BusinessObjects.Service
{
    /// <summary>
    /// Объект, содержащий в себе информацию об услуге и технических перерывах
    /// </summary>
    public class ServiceTechnicalBreak
    {
        /// <summary>
        /// Получает или задает идентификатор услуги.
        /// </summary>
        public int ServiceId { get; set; }

        /// <summary>
        /// Получает или задает сообщение об услуге /техническом перерыве.
        /// </summary>
        public string Message { get; set; }
    }
}
