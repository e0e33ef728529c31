/*
 * Registers the two cache managers with the Windsor container, each under its own interface and
 * with Windsor's default singleton lifestyle, so every resolver of a given interface shares one
 * instance.
 */
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;
using Interfaces.Repository;
using Repositories.Cache;

namespace AppConfigurator.Installers
{
    public class CacheInstaller : IWindsorInstaller
    {
        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            container.Register(
                Component.For<ICacheManager>().
                    ImplementedBy<CacheManager>());

            container.Register(
                Component.For<IServicesCacheManager>().
                    ImplementedBy<ServicesCacheManager>());
        }
    }
}
