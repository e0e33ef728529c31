namespace Interfaces
{
    /// <summary>
    /// A component that checks its own service at start-up (DependencyConfigurator.CheckServices).
    /// </summary>
    public interface IServiceChecker
    {
        bool CheckService();
    }
}
