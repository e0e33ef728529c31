/*
 * Saved payment template with service id, name, property text and optional amount. Service has no
 * DataMember, so the data-contract serializer skips it, while the Json.NET opt-out setting
 * serializes every public property, Service included.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Garvifen.BusinessObjects.Service;

namespace Garvifen.BusinessObjects.VelroTia.Data
{
    [DataContract(Name = "BnkServiceTemplate", Namespace = "")]
    [JsonObject(MemberSerialization.OptOut)]
    public class BnkServiceTemplate : BnkBaseArgs
    {
        [DataMember]
        public int TemplateId { get; set; }

        [DataMember]
        public int ServiceId { get; set; }

        [DataMember]
        public string TemplateName { get; set; }

        [DataMember]
        public string Properties { get; set; }

        [DataMember]
        public decimal? Amount { get; set; }

        public ServiceInfo Service { get; set; }
    }
}
