using Garvifen.BusinessObjects.Enums;

namespace Interfaces
{
    /// <summary>
    /// A module that the start-up pass initializes (DependencyConfigurator) and shuts down again.
    /// </summary>
    public interface IInitializable
    {
        InitializePriority InitPriority { get; }

        bool IsInitialized { get; }

        bool Initialize();

        void Uninitialize();
    }
}
