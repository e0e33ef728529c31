/*
 * Registers the business-logic services with the Windsor container, among them encashment handling
 * and its check printing, statistics, requisites validation, to-do items, authorization, service
 * cards, throttling, signatures and cash snapshots. Each Register call adds one component, and
 * where one implementation is listed for several service types, that single component answers all
 * of them. The encashment check provider is picked when it is resolved: two named providers are
 * registered, and a default factory component chooses between them by name from the printer
 * settings.
 */
namespace AppConfigurator
{
    using BarCodeDesigner;
    using Castle.MicroKernel.Registration;
    using Castle.MicroKernel.SubSystems.Configuration;
    using Castle.Windsor;
    using DigitalSignatureProvider;
    using DigitalSignatureProvider.Interfaces;
    using Garvifen.BusinessObjects.Printers;
    using Interfaces;
    using Interfaces.Authorizer;
    using Interfaces.KioskToDo;
    using Interfaces.RequisitesValidation;
    using Interfaces.Statistic;
    using AuthorizeLocker;
    using PaymentModules;
    using PaymentModules.Encashment.Facotory;
    using PaymentModules.Encashment.Providers;
    using SettingsConfig;
    using SettingsConfig.Sections;
    using Statistic;
    using Garvifen.Terminal.Modules;

    /// <summary>
    /// Класс регистрации модулей бизнес-логики.
    /// </summary>
    public class BLInstaller : IWindsorInstaller
    {
        /// <summary>
        /// Only adds registrations and creates nothing. Unless a lifestyle is set, Windsor's
        /// default is singleton, so each component is built on its first resolve and then shared by
        /// every caller.
        /// </summary>
        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            container.Register(
                Component.For<IEncashmentManager>()
                    .ImplementedBy<EncashmentManager>()
            );

            // One StatisticsManager component backs both IStatisticAccounter and ICryptoSystem, so
            // requests for either get the same instance.
            container.Register(
                Component.For<IStatisticAccounter, ICryptoSystem>()
                    .ImplementedBy<StatisticsManager>()
            );

            container.Register(
                Component.For<IRequisitesValidator>().ImplementedBy<RequisitesValidator>()
            );

            container.Register(
                Component.For<IToDoManager>().ImplementedBy<ToDoManager>()
            );

            container.Register(
                Component.For<IBinarySerializer>().ImplementedBy<BinarySerializer>()
            );

            container.Register(
                Component.For<IFactory<MoneyBag>>().ImplementedBy<MoneyBagFactory>()
            );

            // Named so the factory component below can resolve it by name. This string must match
            // the one in that factory lambda, or the named resolve finds no component.
            container.Register(
                Component.For<IEncashmentCheckProvider>()
                    .ImplementedBy<DefaultEncashmentCheckProvider>()
                    .Named("DefaultEncashmentCheckProvider")
            );

            // The second named provider, which the factory below picks for every
            // EncashmentCheckType other than Standart.
            container.Register(
                Component.For<IEncashmentCheckProvider>()
                    .ImplementedBy<NorviliaEncashmentCheckProvider>()
                    .Named("NorviliaEncashmentCheckProvider")
            );

            // IsDefault makes an unnamed request for IEncashmentCheckProvider get this component
            // instead of the first registration above. Standart selects the default provider, and
            // any other value selects the Norvilia one. Settings are read when the component is
            // first created. Under the default singleton lifestyle, a later settings change takes
            // effect only in a new container.
            container.Register(
                Component
                    .For<IEncashmentCheckProvider>()
                    .UsingFactoryMethod(k => k.Resolve<IEncashmentCheckProvider>(
                                            k.Resolve<SettingsManager>().Settings.PrintersSettings.EncashmentCheckType == EncashmentCheckType.Standart
                                                      ? "DefaultEncashmentCheckProvider"
                                                      : "NorviliaEncashmentCheckProvider")).IsDefault()
            );

            container.Register(
                Component
                    .For<IEncashmentCheckFactory>()
                    .ImplementedBy<EncashmentCheckFactory>()
            );

            // Only one IBarCodeDesigner implementation is registered here, so any request for it
            // gets NorviliaFlatBarCodeDesigner.
            container.Register(
                Component.For<IBarCodeDesigner>()
                    .ImplementedBy<NorviliaFlatBarCodeDesigner>()
            );

            container.Register(
                Component.For<IAuthorizer>()
                    .ImplementedBy<Authorizer>()
            );

            container.Register(
                Component.For<IServiceCardSettings>()
                    .ImplementedBy<ServiceCardSettings>()
            );

            // The service-card services are registered under their own concrete types, so
            // consumers ask for the class itself rather than an interface.
            container.Register(
                Component.For<ServiceCardLoginService>()
                    .ImplementedBy<ServiceCardLoginService>()
            );

            container.Register(
                Component.For<ServiceCardRegistrationService>()
                    .ImplementedBy<ServiceCardRegistrationService>()
            );

            container.Register(
                Component.For<ServiceCardSyncService>()
                    .ImplementedBy<ServiceCardSyncService>()
            );

            // The lifestyle is set explicitly here: one ActionThrottler instance is shared by
            // every component that depends on IActionThrottler.
            container.Register(
                Component.For<IActionThrottler>()
                    .ImplementedBy<ActionThrottler>()
                    .LifestyleSingleton()
            );

            container.Register(
                Component.For<IDigitalSignatureProvider>()
                    .ImplementedBy<GarvifenSignatureProvider>()
            );

            container.Register(
                Component.For<IVerificationProcess>()
                    .ImplementedBy<VerificationProcess>()
            );

            // The implementation is written with its full namespace, PaymentModules.CashSnapshot,
            // because that namespace is not among the using directives.
            container.Register(
                Component.For<ICashSnapshotManager>()
                    .ImplementedBy<PaymentModules.CashSnapshot.CashSnapshotManager>()
            );
        }
    }
}
