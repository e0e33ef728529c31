/*
 * Session-bound request naming payment ids to save as templates.
 */
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.VelroTia
{
    [DataContract(Name = "BnkSaveTemplatesArgs", Namespace = "")]
    public class BnkSaveTemplatesArgs : BnkBaseArgs
    {
        [DataMember]
        public long[] PayIds { get; set; }
    }
}
