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
        ValidateAndPayment,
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
        Input,
        [EnumMember]
        Other,
        [EnumMember]
        System,
        [EnumMember]
        User,
        [EnumMember]
        Client,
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
        ValidateAndPaymentParam,
        [EnumMember]
        VariableBridge,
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
