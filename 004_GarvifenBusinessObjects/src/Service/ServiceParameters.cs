namespace Garvifen.BusinessObjects.Service
{
    using System.Collections.Generic;

    /// <summary>
    /// Параметры услуги
    /// </summary>
    public class ServiceParameters
    {
        /// <summary>
        /// Идентификатор услуги
        /// </summary>
        public int ServiceID { get; set; }

        /// <summary>
        /// Имя услуги
        /// </summary>
        public string ServiceName { get; set; }

        /// <summary>
        /// Набор параметров услуги
        /// </summary>
        public List<string> Parameters { get; set; }
    }
}
