using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects
{
    /// <summary>
    /// Values are implicit from Temporary = 0, so inserting a member shifts every later number.
    /// Serialization is by name.
    /// </summary>
    [DataContract(Name = "VariableType", Namespace ="")]
    public enum VariableType
    {
        [EnumMember]
        Temporary,
        [EnumMember]
        UserInput,
        [EnumMember]
        Payment,
        [EnumMember]
        PaymentParam,
        [EnumMember]
        ValidateOnly,
        [EnumMember]
        DisplayOnly,
        [EnumMember]
        ValidateAndPayment
    }
}
