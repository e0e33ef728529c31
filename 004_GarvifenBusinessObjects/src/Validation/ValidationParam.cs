namespace Garvifen.BusinessObjects.Validation
{
    /// <summary>
    /// What a requisites validation asks the server (RequestType, language) and how the screens
    /// show it.
    /// </summary>
    public class ValidationParam
    {
        public ValidationParam()
        {
        }

        public ValidationParam(string requestType)
        {
            RequestType = requestType;
        }

        public string RequestType { get; set; }

        public string CurrentLanguage { get; set; }

        public bool ShowValidationScreen { get; set; }

        public bool DoNotCloseValidationScreen { get; set; }

        /// <summary>
        /// The answer sets the service's validation state even when RequestType is not
        /// ValidateAccount.
        /// </summary>
        public bool OverrideServiceState { get; set; }
    }
}
