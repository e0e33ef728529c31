/*
 * Session-bound request naming the payment ids whose checks go to email.
 */
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.VelroTia
{
    [DataContract(Name = "BnkCheckToEmailArgs", Namespace = "")]
    public class BnkCheckToEmailArgs : BnkBaseArgs
    {
        [DataMember]
        public long[] PayIds { get; set; }
    }
}
