using System;
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.Service
{
    /// <summary>
    /// Поставщик услуг.
    /// </summary>
    [Serializable]
    [DataContract(Name = "Provider", Namespace = "")]
    public class Provider
    {
        /// <summary>
        /// Only [DataMember] properties cross the data contract, so a new property needs the
        /// attribute too.
        /// </summary>
        [DataMember]
        public int ProviderID { get; set; }

        [DataMember]
        public string ProviderName { get; set; }

        [DataMember]
        public string ProviderDescription { get; set; }
    }
}
