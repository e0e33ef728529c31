namespace Dispatcher.Helpers
{
    /// <summary>
    /// Texts of the base screens named in code; a member's value is the text's uid in the
    /// language table (used for OverrideUids).
    /// </summary>
    public enum BaseUID
    {
        ChooseService,
        ChooseServiceApp
    }
}
