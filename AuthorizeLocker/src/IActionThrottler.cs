namespace AuthorizeLocker
{
    /// <summary>
    /// Shared throttling state of the log-in services (AppConfigurator registers it as a singleton).
    /// </summary>
    public interface IActionThrottler
    {
    }
}
