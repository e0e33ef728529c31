namespace Interfaces.NewFolder1
{
    /// <summary>
    /// The runner of the registered IAfterStartTask components.
    /// </summary>
    public interface IAfterStartTasks
    {
    }
}
