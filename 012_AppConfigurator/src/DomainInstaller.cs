/*
 * Registers the dispatcher domain pieces: the command that updates payment methods, plus
 * SoftVersionProvider and TODataProvider, which are also exposed as IInitializable.
 */
namespace AppConfigurator
{
    using Castle.MicroKernel.Registration;
    using Castle.MicroKernel.SubSystems.Configuration;
    using Castle.Windsor;
    using Interfaces;
    using Garvifen.Dispatcher.Domain.Features;
    using Garvifen.Dispatcher.Infrastructure.Features;
    using Garvifen.Dispatcher.Infrastructure.Providers;
    using Garvifen.Dispatcher.Infrastructure.Providers.Implementations;

    /// <summary>
    /// Holds no state; it only adds registrations when Windsor calls Install.
    /// </summary>
    public class DomainInstaller : IWindsorInstaller
    {
        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            container.Register(
                Component.For<IUpdatePaymentMethodsDomainCommand>()
                    .ImplementedBy<UpdatePaymentMethodsDomainCommand>()
            );

            // Forwarding to IInitializable puts the version provider into DependencyConfigurator's
            // startup and shutdown passes, and TODataProvider below is wired the same way.
            container.Register(
                Component.For<ISoftVersionProvider>()
                    .Forward<IInitializable>()
                    .ImplementedBy<SoftVersionProvider>()
            );

            container.Register(
                Component.For<ITODataProvider>()
                    .Forward<IInitializable>()
                    .ImplementedBy<TODataProvider>()
            );
        }
    }
}
