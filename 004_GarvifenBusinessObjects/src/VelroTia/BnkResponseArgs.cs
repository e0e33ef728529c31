/*
 * Generic reply with a result flag and message, plus the inherited session GUID.
 */
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.VelroTia
{
    [DataContract(Name = "BnkResponseArgs", Namespace = "")]
    public class BnkResponseArgs : BnkBaseArgs
    {
        [DataMember]
        public bool Result { get; set; }

        [DataMember]
        public string Message { get; set; }
    }
}
