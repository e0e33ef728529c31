/*
 * Kinds of target a banner can reference, numbered from 1 so the default 0 matches no member,
 * serialized by member name.
 */
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.Banner
{
    [DataContract(Name = "ReferenceTypes", Namespace = "")]
    public enum ReferenceTypes
    {
        [EnumMember]
        ReferenceToService = 1,
        [EnumMember]
        ReferenceToServiceGroup = 2,
        [EnumMember]
        ReferenceToSecondMonitor = 3,
        [EnumMember]
        ReferenceToGroup = 4
    }
}
