using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects
{
    /// <summary>
    /// Values are implicit from Temporary = 0, so inserting a member shifts every later number.
    /// User and Input stand for UserInput, ValidateAndPaymentParam for ValidateAndPayment: each
    /// follows the member it names, and Other, Client and VariableBridge keep their numbers.
    /// Serialization is by name: a value is written under its first-declared name.
    /// </summary>
    [DataContract(Name = "VariableType", Namespace ="")]
    public enum VariableType
    {
        [EnumMember]
        Temporary,
        [EnumMember]
        UserInput,
        [EnumMember]
        User = UserInput,
        [EnumMember]
        Input = UserInput,
        [EnumMember]
        Payment,
        [EnumMember]
        PaymentParam,
        [EnumMember]
        ValidateOnly,
        [EnumMember]
        DisplayOnly,
        [EnumMember]
        ValidateAndPayment,
        [EnumMember]
        ValidateAndPaymentParam = ValidateAndPayment,
        [EnumMember]
        Local,
        [EnumMember]
        Persistent,
        [EnumMember]
        Current,
        [EnumMember]
        Hidden,
        [EnumMember]
        ReadOnly,
        [EnumMember]
        Other = 13,
        [EnumMember]
        System,
        [EnumMember]
        Client = 16,
        [EnumMember]
        ClientService,
        [EnumMember]
        ClientPays,
        [EnumMember]
        Context,
        [EnumMember]
        Dynamic,
        [EnumMember]
        Additional,
        [EnumMember]
        InternalVariable,
        [EnumMember]
        VariableBridge = 24,
        [EnumMember]
        Web,
        [EnumMember]
        Signature,
        [EnumMember]
        ContractResult,
        [EnumMember]
        FinTechExtendedDetails,
        [EnumMember]
        DecimalGroup,
        [EnumMember]
        Boolean,
        [EnumMember]
        Int,
        [EnumMember]
        String,
        [EnumMember]
        Text,
        [EnumMember]
        VAR_CLOB_OUT
    }
}
