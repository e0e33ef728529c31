namespace Dispatcher.Helpers
{
    /// <summary>
    /// Names of page variables that pages pass to each other.
    /// </summary>
    public static class VarName
    {
        /// <summary>
        /// "True" while the page being returned to should take back the Back/Next commands it had
        /// before.
        /// </summary>
        public const string NeedSetLastCommandsOnPreviousPage = "NeedSetLastCommandsOnPreviousPage";
    }
}
