namespace Garvifen.BusinessObjects.Service
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// Объект аргументов запроса для получения хэша информации по услугам.
    /// </summary>
    [Serializable]
    [DataContract(Name = "GetServicesInfoHashArgs", Namespace = "")]
    public class GetServicesInfoHashArgs
    {
        /// <summary>
        /// Список идентификаторов услуг.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public List<int> ServiceIds { get; set; }
    }
}
