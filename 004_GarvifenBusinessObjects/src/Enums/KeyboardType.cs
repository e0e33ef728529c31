using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.Enums
{
    /// <summary>
    /// Serialized by member name. None is 0, the default. Explicit numbers keep casts stable if
    /// members are reordered. Numeric and ChoiceList stand for NumberWithSelect, TextPassword for
    /// Password, DatePicker for Date and AmountInputKeyboard for AmountEnter, and are serialized
    /// under those first names.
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
        Numeric = NumberWithSelect,
        [EnumMember]
        TextPassword = Password,
        [EnumMember]
        DatePicker = Date,
        [EnumMember]
        ChoiceList = NumberWithSelect,
        [EnumMember]
        Dependent = 15,
        [EnumMember]
        AmountInputKeyboard = AmountEnter
    }
}
