/*
 * Registers the client-service components, one implementation for each: the manager, the service
 * context, the refund context and the payment-method type manager.
 */
namespace AppConfigurator
{
    using Castle.MicroKernel.Registration;
    using Castle.MicroKernel.SubSystems.Configuration;
    using Castle.Windsor;
    using Interfaces.ClientService;
    using ClientServices;

    /// <summary>
    /// Класс регистрации сервиса работы с клиентом.
    /// </summary>
    public class ClientServiceInstaller : IWindsorInstaller
    {
        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            container.Register(
                Component.For<IClientServiceManager>()
                .ImplementedBy<ClientServiceManager>());

            container.Register(
                Component.For<IClientServiceContext>()
                .ImplementedBy<ClientServiceContext>());

            container.Register(
                Component.For<IRefundContext>()
                .ImplementedBy<RefundContext>());

            // One PaymentMethodTypeManager component serves both IPaymentMethodTypeProvider and
            // IPaymentMethodTypeManager, so both requests share one instance. Without the Forward,
            // IPaymentMethodTypeManager would have no registration here.
            container.Register(
                Component.For<IPaymentMethodTypeProvider>()
                .Forward<IPaymentMethodTypeManager>()
                .ImplementedBy<PaymentMethodTypeManager>());
        }
    }
}
