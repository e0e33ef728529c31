using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.Enums
{
    /// <summary>
    /// Serialized by member name. None is 0, the default. Explicit numbers keep casts stable if
    /// members are reordered.
    /// </summary>
    [DataContract(Name = "KeyboardType", Namespace = "")]
    public enum KeyboardType
    {
        [EnumMember]
        None = 0,
        [EnumMember]
        AutoComplete = 1,
        [EnumMember]
        Date = 2,
        [EnumMember]
        Number = 3,
        [EnumMember]
        Phone = 4,
        [EnumMember]
        Text = 5,
        [EnumMember]
        Password = 6,
        [EnumMember]
        NumberWithSelect = 7,
        [EnumMember]
        AmountEnter = 8,
        [EnumMember]
        No_Keypad = 9,
        [EnumMember]
        Rus = 10,
        [EnumMember]
        Numeric = 11,
        [EnumMember]
        TextPassword = 12,
        [EnumMember]
        DatePicker = 13,
        [EnumMember]
        ChoiceList = 14,
        [EnumMember]
        Dependent = 15,
        [EnumMember]
        AmountInputKeyboard = 16
    }
}
