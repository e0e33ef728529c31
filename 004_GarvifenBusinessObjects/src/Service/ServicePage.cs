using System;
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.Service
{
    /// <summary>
    /// Сервисная страница услуги.
    /// </summary>
    [Serializable]
    [DataContract(Name = "ServicePage", Namespace = "")]
    public class ServicePage
    {
        /// <summary>
        /// Only [DataMember] properties are carried by the contract, so keep the attribute on new
        /// ones.
        /// </summary>
        [DataMember]
        public int ServicePageId { get; set; }

        [DataMember]
        public string ServicePageName { get; set; }
    }
}
