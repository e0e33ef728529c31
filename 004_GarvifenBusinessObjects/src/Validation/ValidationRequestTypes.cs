using System.Collections.Generic;

namespace Garvifen.BusinessObjects.Validation
{
    /// <summary>
    /// Request types of the auxiliary validations (codes, pushes, confirmations, card and name
    /// checks) that pages start themselves. They always go to the server, and their failure does
    /// not mark the service's requisites invalid.
    /// </summary>
    public static class ValidationRequestTypes
    {
        public static readonly HashSet<string> RequiredValidationRequestTypes = new HashSet<string>
        {
            ValidationDataKey.GenerateWelvitoCodeRequestType,
            ValidationDataKey.ResendGenerateWelvitoCodeRequestType,
            ValidationDataKey.VerifyNfcCardRequestType,
            ValidationDataKey.ValidateWelvitoCodeFtRequestType,
            ValidationDataKey.ValidateWelvitoCodeFtCallRequestType,
            ValidationDataKey.ConfirmFtCallRequestType,
            ValidationDataKey.ConfirmFTRecallRequestType,
            ValidationDataKey.SendMonobankPushRequestType,
            ValidationDataKey.GenerateTelegramQrRequestType,
            ValidationDataKey.ValidateClientFullNameRequestType,
            ValidationDataKey.SendTelriRenPushRequestType,
            ValidationDataKey.SendBrisaTiaPushRequestType,
        };

        /// <summary>
        /// The request types a page invokes itself and waits for.
        /// </summary>
        public static IEnumerable<string> Types => RequiredValidationRequestTypes;
    }
}
