namespace Interfaces.DB.Enums
{
    /// <summary>
    /// Messages of the terminal's language table that the screens name in code; a member's value is
    /// the message's uid for LanguageContext.Translate.
    /// </summary>
    public enum Terminal1LangMessage
    {
        IncompletePayment1,
        IncompletePayment2,
        SelectVerificationMethod,
        ErrorWhenSendingRequestRefundPayment,
        CountGenerationSmsCodeLimitExceeded,
        Unspecified
    }
}
