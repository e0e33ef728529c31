namespace Interfaces.Watchers
{
    /// <summary>
    /// Watcher that checks the connection to the server by ping.
    /// </summary>
    public interface IPingChecker
    {
    }
}
