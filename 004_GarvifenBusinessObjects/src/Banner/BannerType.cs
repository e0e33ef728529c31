/*
 * Banner kinds, serialized by member name via DataContract with an empty namespace.
 */
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.Banner
{
    [DataContract(Name = "BannerType", Namespace = "")]
    public enum BannerType
    {
        [EnumMember]
        Service = 1,
        [EnumMember]
        SecondMonitor = 2
    }
}
