/*
 * Abstract base giving each derived request or response contract a session GUID string member.
 */
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.VelroTia
{
    [DataContract(Name = "BnkBaseArgs", Namespace = "")]
    public abstract class BnkBaseArgs
    {
        [DataMember]
        public string SessionGuid { get; set; }
    }
}
