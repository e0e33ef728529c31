using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.Banner
{
    /// <summary>
    /// Специальные условия, которые определяют показывать ли баннер
    /// </summary>
    [DataContract(Name = "BannerShowMode", Namespace = "")]
    public enum BannerShowMode
    {
        /// <summary>
        /// No explicit values, so ForAll is 0 and is the default of the type.
        /// </summary>
        [EnumMember]
        ForAll,

        [EnumMember]
        ForServiceOnly
    }
}
