namespace Interfaces.AfterStartTasks
{
    /// <summary>
    /// Work started once the terminal is up (multimedia download, display resolution...), and
    /// stopped again when it shuts down.
    /// </summary>
    public interface IAfterStartTask
    {
        void Run();

        void Stop();
    }
}
