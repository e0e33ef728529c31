namespace Garvifen.BusinessObjects.Statistic
{
    using System;

    /// <summary>
    /// Статистика по услуге.
    /// </summary>
    public class ServiceStatistic
    {
        /// <summary>
        /// Идентификатор записи статистики.
        /// </summary>
        public int ServiceStatisticId { get; set; }

        /// <summary>
        /// Тип статистики. Обратиться к типу из сервиса.
        /// </summary>
        public int ServiceStatisticType { get; set; }

        /// <summary>
        /// Идентификатор услуги.
        /// </summary>
        public int ServiceId { get; set; }

        /// <summary>
        /// Идентификатор кнопки, при нажатии на которую открывалась услуга.
        /// </summary>
        public int? ButtonId { get; set; }

        /// <summary>
        /// Идентификатор группы услуг, при выборе которой была отображена услуга.
        /// </summary>
        public int? ServiceGroupId { get; set; }

        /// <summary>
        /// Признак,что у услуги несоклько контекстов. Для Saldo лицевые.
        /// </summary>
        public bool IsMultiContext { get; set; }

        /// <summary>
        /// Количество переходов в услугу.
        /// </summary>
        public int NumberOfTransitions { get; set; }

        /// <summary>
        /// Количество транзакций.
        /// </summary>
        public int NumberOfTransactions { get; set; }

        /// <summary>
        /// Дата последней отправки статистики на сервек.
        /// </summary>
        public DateTime? LastSendDate { get; set; }

        /// <summary>
        /// Дата начала сбора статистики по сових с момента последней отправки статистики.
        /// </summary>
        public DateTime StartOfStatisticCollection { get; set; }

        /// <summary>
        /// Нужно ли отправлять запись статистики на сервер во время следующего обмена с сервером.
        /// </summary>
        public bool NeedToSend { get; set; }
    }
}
