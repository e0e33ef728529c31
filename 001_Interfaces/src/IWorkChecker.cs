namespace Interfaces
{
    /// <summary>
    /// Checks, on every pass of the background senders, whether the terminal still works and
    /// acts when it does not.
    /// </summary>
    public interface IWorkChecker
    {
        void CheckIfTerminalIsWorking();
    }
}
