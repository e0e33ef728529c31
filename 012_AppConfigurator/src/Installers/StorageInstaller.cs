/*
 * Registers the storage manager as its own concrete type and prepares its storage immediately,
 * during installation rather than on first use.
 */
using System.ComponentModel;
using System.Windows;
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;
using LocalStorage;
using Component = Castle.MicroKernel.Registration.Component;

namespace AppConfigurator.Installers
{
    public class StorageInstaller : IWindsorInstaller
    {
        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            container.Register(
                Component.For<StorageManager>().
                    ImplementedBy<StorageManager>());

            // Resolving here creates the singleton instance that later resolvers get, so the setup
            // below applies to that same object.
            StorageManager storageManager = container.Resolve<StorageManager>();
            // Inside a WPF designer a fresh Storage is assigned instead of running Initialize.
            if (DesignerProperties.GetIsInDesignMode(new DependencyObject()))
            {
                storageManager.Storage = new Storage();
            }
            else
                storageManager.Initialize();
        }
    }
}
