namespace Garvifen.BusinessObjects.Service
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Перевод строки интерфейса или услуги на один язык (строка таблицы языков).
    /// </summary>
    [Serializable]
    [DataContract(Name = "ServicePageLangParam", Namespace = "")]
    public class ServicePageLangParam
    {
        /// <summary>
        /// Язык.
        /// </summary>
        [DataMember]
        public int LangID { get; set; }

        /// <summary>
        /// Идентификатор строки словаря.
        /// </summary>
        [DataMember]
        public int LangDictID { get; set; }

        /// <summary>
        /// Услуга, к которой относится перевод.
        /// </summary>
        [DataMember]
        public int? LangServID { get; set; }

        [DataMember]
        public string SubItem { get; set; }

        [DataMember]
        public string Value { get; set; }
    }
}
