/*
 * Session-bound request listing the integer ids of templates to delete.
 */
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.VelroTia
{
    [DataContract(Name = "BnkDeleteTemplateArgs", Namespace = "")]
    public class BnkDeleteTemplateArgs : BnkBaseArgs
    {
        [DataMember]
        public int[] Templates { get; set; }
    }
}
