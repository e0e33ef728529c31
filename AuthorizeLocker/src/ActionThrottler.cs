namespace AuthorizeLocker
{
    /// <summary>
    /// Declares no members; it only supplies a type for IActionThrottler.
    /// </summary>
    public class ActionThrottler : IActionThrottler
    {
    }
}
