/*
 * Registers the database layer so that every database service interface resolves to one
 * ITerminalDbLayer object, chosen when it is first needed. Two named implementations are
 * registered: a full TerminalDbLayer and a DummyTerminalDbLayer. A third component forwards the
 * long list of IDB interfaces to a factory method. That factory checks for a terminal certificate
 * and resolves one of the named layers, so without a certificate the dummy layer serves all of
 * those interfaces.
 */
namespace AppConfigurator
{
    using Castle.MicroKernel;
    using Castle.MicroKernel.Registration;
    using Castle.MicroKernel.SubSystems.Configuration;
    using Castle.Windsor;
    using Interfaces.DB;
    using Garvifen.Terminal.Modules;

    /// <summary>
    /// Класс регистрации модуля БД.
    /// </summary>
    public class DbLayerInstaller : IWindsorInstaller
    {
        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            // The full layer also answers IDBManager and IDBCertificates directly. As the first
            // registration of ITerminalDbLayer and IDBCertificates, it is what an unnamed request
            // for those services gets, since no later registration is marked IsDefault.
            container.Register(
                Component.For<IDBManager,
                               IDBCertificates,
                               ITerminalDbLayer>()
                         .ImplementedBy<TerminalDbLayer>()
                         .Named("Garvifen.Terminal.Modules.TerminalDbLayer"));

            // Named so the factory can pick it when no terminal certificate is present.
            container.Register(
                Component.For<ITerminalDbLayer>()
                        .ImplementedBy<DummyTerminalDbLayer>()
                        .Named("Garvifen.Terminal.Modules.DummyTerminalDbLayer"));

            // The object the factory returns is handed out as each of these services, so either
            // layer it picks must implement all of them. With Windsor's default singleton
            // lifestyle the factory runs once per container, so a certificate installed later
            // takes effect only after the container is rebuilt.
            container.Register(Component.For<IDBSettingsConfig>()
                                        .Forward<IDBServiceManager>()
                                        .Forward<IDBServerAddressManager>()
                                        .Forward<IDBKioskLockManager>()
                                        .Forward<IDBLanguageManager>()
                                        .Forward<IDBTrafficManager>()
                                        .Forward<IDBMultimediaManager>()
                                        .Forward<IDBSurveyManager>()
                                        .Forward<IDBStatisticManager>()
                                        .Forward<IDBPaymentManager>()
                                        .Forward<IDBPayoutManager>()
                                        .Forward<IDBPaymentMethodManager>()
                                        .Forward<IDBCassetteManager>()
                                        .Forward<IDBAdvertisementManager>()
                                        .Forward<IDbAdManager>()
                                        .Forward<IDBEventManager>()
                                        .Forward<IDBKioskEventManager>()
                                        .Forward<IDBKioskDeviceManager>()
                                        .Forward<IDBKioskData>()
                                        .Forward<IExecuteQuery>()
                                        .Forward<IDBPaymentContext>()
                                        .Forward<IDBTerminalDataProvider>()
                                        .Forward<IDBUserManager>()
                                        .Forward<IDBRequestCacheManager>()
                                        .Forward<IDBBillsManager>()
                                        .Forward<IDBAuthorizeManager>()
                                        .Forward<IDBLogsManager>()
                                        .Forward<IDBButtonsManager>()
                                        .Forward<IDBDispenserManager>()
                                        .Forward<IDBDetailsManager>()
                                        .Forward<IDBUiResourcesManager>()
                                        .Forward<IDBCertificates>()
                                        .Forward<IDBTerminalEvaluations>()
                                        .Forward<IDBToDos>()
                                        .Forward<IDBCashSnapshotManager>()
                                        .Forward<IDBServiceCardManager>()
                         .UsingFactoryMethod<ITerminalDbLayer>(TerminalDbLayerServiceFactory));
        }

        /// <summary>
        /// Resolves by name rather than by type, which bypasses the default choice for
        /// ITerminalDbLayer. The names must match the ones given in Install.
        /// </summary>
        private static ITerminalDbLayer TerminalDbLayerServiceFactory(IKernel kernel)
        {
            if (Certificates.GetTerminalCertificate() == null)
            {
                return kernel.Resolve<ITerminalDbLayer>("Garvifen.Terminal.Modules.DummyTerminalDbLayer");
            }

            return kernel.Resolve<ITerminalDbLayer>("Garvifen.Terminal.Modules.TerminalDbLayer");
        }
    }
}
