using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;
using Garvifen.BusinessObjects.Payments;
using Garvifen.Terminal.Modules;
using Interfaces;
using Interfaces.PaymentReceiver;
using PaymentsSender.Senders;

namespace AppConfigurator.Installers
{
    public class PaymentsReceiverInstaller : IWindsorInstaller
    {
        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            // The receiver is the first module initialized (InitializePriority.FIRST).
            container.Register(
                Component.For<IPaymentsReceiver>()
                    .Forward<IInitializable>()
                    .ImplementedBy<PaymentsReceiver>());

            // Not forwarded to IInitializable. The sender is built only when first resolved or
            // injected, after the receiver's initialization.
            container.Register(
                Component.For<IPaymentsSender>()
                    .ImplementedBy<UndeliveredPaymentsSender>());
        }
    }
}
