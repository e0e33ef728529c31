/*
 * Kiosk parameter identifiers with explicit, non-contiguous numbers (70–75, 93–95, 121–123, 125,
 * 130), so a cast from a stored number only matches when it is one of these. DataContract
 * serialization writes the member name, not the number.
 */
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.Enums
{
    [DataContract(Name = "KioskParamTypes", Namespace = "")]
    public enum KioskParamTypes
    {
        [EnumMember]
        KioskID = 70,
        [EnumMember]
        KioskAddress = 71,
        [EnumMember]
        LimitProfile = 72,
        [EnumMember]
        OuterProfile = 73,
        [EnumMember]
        Places = 74,
        [EnumMember]
        BankOfficeCod = 75,
        [EnumMember]
        DefaultKioskGroup = 93,
        [EnumMember]
        PingFrequency = 94,
        [EnumMember]
        SerialNumber = 95,
        [EnumMember]
        KioskStreettype = 121,
        [EnumMember]
        KioskStreetname = 122,
        [EnumMember]
        KioskHouse = 123,
        [EnumMember]
        KioskOutdoors = 125,
        [EnumMember]
        CarryingAmount = 130
    }
}
