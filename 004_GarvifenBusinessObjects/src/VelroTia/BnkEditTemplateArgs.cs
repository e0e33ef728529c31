/*
 * Session-bound request carrying one full template, itself a session-bearing contract, to edit.
 */
using System.Runtime.Serialization;
using Garvifen.BusinessObjects.VelroTia.Data;

namespace Garvifen.BusinessObjects.VelroTia
{
    [DataContract(Name = "BnkEditTemplateArgs", Namespace = "")]
    public class BnkEditTemplateArgs : BnkBaseArgs
    {
        [DataMember]
        public BnkServiceTemplate Template { get; set; }
    }
}
