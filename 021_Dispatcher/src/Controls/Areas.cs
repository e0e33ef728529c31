namespace Dispatcher.Controls
{
    /// <summary>
    /// Page areas (Page.PageArea) that are handled together in the page history.
    /// </summary>
    public static class Areas
    {
        /// <summary>
        /// The areas of the client verification pages (phone number, full name): they are taken
        /// out of the history once the verification is done.
        /// </summary>
        public static readonly string[] VerificationsAreas = { "PhoneNumberVerification", "FullNameConfirm" };
    }
}
