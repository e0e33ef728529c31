namespace Interfaces
{
    /// <summary>
    /// The named-pipe server through which other programs on the terminal reach the dispatcher.
    /// </summary>
    public interface IPipeServerManager
    {
        /// <summary>
        /// Name of the pipe the server listens on.
        /// </summary>
        string PipeName { get; }
    }
}
