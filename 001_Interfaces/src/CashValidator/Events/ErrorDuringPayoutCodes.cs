namespace Interfaces.CashValidator.Events
{
    public enum ErrorDuringPayoutCodes
    {
        /// <summary>
        /// пока не отдавал
        /// </summary>
        ValidatorError = -1, 
        /// <summary>
        /// Value 0, so default(ErrorDuringPayoutCodes) is ReverseValidationFail, not ValidatorError
        /// at -1.
        /// </summary>
        ReverseValidationFail = 0,
        NoteJammedInTransport = 1, 
        CashboxError = 2,
        PayoutStalled = 3, 
        PayoutCancelledDueToPollTimeout = 4,

        /// <summary>
        /// Set by the kiosk, not by the device: the validator stopped answering during the payout.
        /// </summary>
        ValidatorIsNotRespondingForTooLongTime = 5
    };
}
