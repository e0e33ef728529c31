namespace Interfaces
{
    /// <summary>
    /// A loader the start-up runs once, after the components are registered
    /// (DependencyConfigurator: service dictionary, languages, certificates).
    /// </summary>
    public interface ILoader
    {
        void Load();
    }
}
