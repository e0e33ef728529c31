using AppConfigurator.Loaders;
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;
using Interfaces;

namespace AppConfigurator.Installers
{
    /// <summary>
    /// All three share the ILoader service. A single Resolve&lt;ILoader&gt; would return only the
    /// first registered, ServiceDictionaryLoader.
    /// </summary>
    public class LoadersInstaller : IWindsorInstaller
    {
        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            // Run one after another by DependencyConfigurator.RunLoaders, in this order.
            container.Register(
                Component.For<ILoader>().ImplementedBy<ServiceDictionaryLoader>(),
                Component.For<ILoader>().ImplementedBy<LanguageLoader>(),
                Component.For<ILoader>().ImplementedBy<ImportCertificates>());
        }
    }
}
