/*
 * Registers the coin acceptor with a COM-port builder and a ComDeviceSearchManager, the same
 * three-part pattern the Mindeo scanner uses.
 */
namespace AppConfigurator
{
    using Castle.MicroKernel.Registration;
    using Castle.MicroKernel.SubSystems.Configuration;
    using Castle.Windsor;
    using Interfaces;
    using Interfaces.Device;
    using Interfaces.Device.Builders;
    using Interfaces.Device.CoinAcceptor;
    using Garvifen.CctalkLib;
    using DeviceManager.Builders;
    using DeviceManager.SearchManagers;

    /// <summary>
    /// Класс регистрации приёмника монет.
    /// </summary>
    public class CoinAcceptorInstaller : IWindsorInstaller
    {
        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            container.Register(
                Component.For<ICoinAcceptor>()
                    .ImplementedBy<CoinAcceptor>());

            // The builder is exposed both as IComPortDeviceBuilder and as the generic
            // IDeviceBuilder for ICoinAcceptor, and one instance backs both.
            container.Register(
                Component.For<IComPortDeviceBuilder<ICoinAcceptor>>()
                    .Forward<IDeviceBuilder<ICoinAcceptor>>()
                    .ImplementedBy<CoinAcceptorBuilder>());

            // Forwarding to IInitializable lets DependencyConfigurator find this search manager
            // and initialize it at startup.
            container.Register(
                Component.For<IDeviceSearchManager<ICoinAcceptor>>()
                    .Forward<IInitializable>()
                    .ImplementedBy<ComDeviceSearchManager<ICoinAcceptor>>());
        }
    }
}
