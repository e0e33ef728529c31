using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;
using DigitalSignatureProvider;
using Interfaces;
using Interfaces.Certificates;
using Interfaces.Modules;
using Interfaces.Network.Loader;
using Network;
using Network.ServiceClients.Model;
using Repositories.Download;

namespace AppConfigurator.Installers
{
    public class ModulesInstaller : IWindsorInstaller
    {
        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            // Registered under their own class types. With Windsor's default singleton lifestyle,
            // everything that takes an ApplicationContext or a PersonalAreaSession shares one
            // instance.
            container.Register(
                Component.For<ApplicationContext>());

            container.Register(
                Component.For<PersonalAreaSession>());

            // The connection manager is initialized first of all (InitializePriority.Critical).
            container.Register(
                Component.For<IConnectionManager>()
                    .Forward<IInitializable>()
                    .ImplementedBy<ConnectionManager>());

            // These two also forward to IInitializable so they join the startup initialization
            // pass.
            container.Register(
                Component.For<IRemoteController>()
                    .Forward<IInitializable>()
                    .ImplementedBy<RemoteController.RemoteController>());

            container.Register(
                Component.For<IEventsSender>()
                    .Forward<IInitializable>()
                    .ImplementedBy<EventsSender.EventsSender>());

            // Checked by DependencyConfigurator.CheckServices once the modules are up.
            container.Register(
                Component.For<ICertificateManager>()
                    .Forward<IServiceChecker>()
                    .ImplementedBy<CertificateManager>());

            // Not an IInitializable, so it is built only when something resolves it or depends on
            // it.
            container.Register(
                Component.For<IMultimediaDownloadManager>()
                    .ImplementedBy<MultimediaDownloader>());
        }
    }
}
