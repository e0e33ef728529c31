namespace Garvifen.BusinessObjects.Service
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Объект, содержащий в себе информацию о категории услуги.
    /// </summary>
    [Serializable]
    [DataContract(Name = "ServiceCategory", Namespace = "")]
    public class ServiceCategory
    {
        /// <summary>
        /// Получает или задает идентификатор категории.
        /// </summary>
        [DataMember]
        public int ServiceCategoryId { get; set; }

        /// <summary>
        /// Получает или задает имя категории.
        /// </summary>
        [DataMember(EmitDefaultValue=false)]
        public string ServiceCategoryName { get; set; }

        /// <summary>
        /// Получает или задает идентификатор общей категории.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public int? CommonServiceCategoryId { get; set; }

        /// <summary>
        /// Получает или задает количество платежей за последний месяц в платежами ФМ
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public int? FMPaymentsCount { get; set; }
    }
}
