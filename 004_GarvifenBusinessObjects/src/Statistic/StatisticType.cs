namespace Garvifen.BusinessObjects.Statistic
{
    using System.Runtime.Serialization.Json;
    using System.Runtime.Serialization;

    /// <summary>
    /// Тип записи в статистике.
    /// </summary>
    [DataContract(Name = "StatisticType", Namespace = "")]
    public class StatisticType
    {
        /// <summary>
        /// Идентификатор типа события.
        /// </summary>
        [DataMember]
        public int StatisticTypeID { get; set; }

        /// <summary>
        /// Идентификатор того, кто сгенерировал запись. Должен быть у всех типов, кроме 0.
        /// </summary>
        [DataMember]
        public int StatisticAuthorID { get; set; }

        /// <summary>
        /// Нужно ли группировать записи статистики по внутреннему идентификатору. 
        /// </summary>
        [DataMember]
        public bool GroupByObjectID { get; set; }

        /// <summary>
        /// Режим группировки по времени. Должны быть заполнены только те записи, режим которых в этом поле отличается от нуля.
        /// </summary>
        [DataMember]
        public int GroupPeriodType { get; set; }

        /// <summary>
        /// Частота отправки статистики
        /// </summary>
        [DataMember]
        public int SendingFrequency { get; set; }
    }
}
