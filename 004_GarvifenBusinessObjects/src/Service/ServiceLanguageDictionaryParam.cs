namespace Garvifen.BusinessObjects.Service
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Название услуги или кнопки на языках интерфейса (строка словаря языков).
    /// </summary>
    [Serializable]
    [DataContract(Name = "ServiceLanguageDictionaryParam", Namespace = "")]
    public class ServiceLanguageDictionaryParam
    {
        /// <summary>
        /// Идентификатор строки словаря.
        /// </summary>
        [DataMember]
        public int LanguageId { get; set; }

        [DataMember]
        public string UaLanguage { get; set; }

        [DataMember]
        public string RuLanguage { get; set; }

        [DataMember]
        public string EnLanguage { get; set; }
    }
}
