namespace Interfaces
{
    /// <summary>
    /// Marks a component that the start-up resolves right after the installers run, to break
    /// cyclic dependencies (DependencyConfigurator.ReseolveAfterInstall).
    /// </summary>
    public interface IReseolveAfterInstall
    {
    }
}
