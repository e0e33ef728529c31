namespace AuthorizeLocker
{
    public enum ServiceCardCheckResult
    {
        Recognized,
        NotFound,
        NotActive,
        Revoked,
        MobilePayWallet,
        NotInserted,

        /// <summary>
        /// No pepper from the server yet, so no card can be hashed.
        /// </summary>
        NotReady,

        Disabled
    }
}
