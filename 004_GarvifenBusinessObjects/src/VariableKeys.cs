namespace Garvifen.BusinessObjects
{
    /// <summary>
    /// Names of the client service variables that the validation and the client identification
    /// pages exchange.
    /// </summary>
    public static class VariableKeys
    {
        /// <summary>Message of the last validation answer, shown to the client.</summary>
        public const string ValidateMessage = "validate_message";

        /// <summary>"1" once the client's phone number is confirmed.</summary>
        public const string ClientConfirmed = "client_confirmed";

        /// <summary>Set when the client must enter the confirmation code at once.</summary>
        public const string ForceEnterFt = "force_enter_welvito_code_ft";

        /// <summary>Keeps the kiosk lock open while the page is left for the next one.</summary>
        public const string DoNotCloseKioskLock = "DoNotCloseKioskLock";
    }
}
