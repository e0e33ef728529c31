using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;
using DeviceManager.Pos;
using DeviceManager.Builders;
using DeviceManager.SearchManagers;
using Interfaces;
using Interfaces.Device;
using Interfaces.Device.Builders;
using Interfaces.PosTerminal;

namespace AppConfigurator.Installers
{
    public class PosInstaller : IWindsorInstaller
    {
        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            // Forwarded so that code asking for the generic IDeviceBuilder<IPosTerminal> and code
            // asking for the COM-port builder get the same PosTerminalBuilder. The search manager
            // below relies on one of these.
            container.Register(
                Component.For<IComPortDeviceBuilder<IPosTerminal>>()
                    .Forward<IDeviceBuilder<IPosTerminal>>()
                    .ImplementedBy<PosTerminalBuilder>());

            // The search manager is shared by the payment and settlement managers; these three
            // join the startup initialization pass.
            container.Register(
                Component.For<IDeviceSearchManager<IPosTerminal>>()
                    .Forward<IInitializable>()
                    .ImplementedBy<ComDeviceSearchManager<IPosTerminal>>());

            container.Register(
                Component.For<IPosPaymentManager>()
                    .Forward<IInitializable>()
                    .ImplementedBy<PosPaymentManager>());

            container.Register(
                Component.For<IPosSettlementManager>()
                    .Forward<IInitializable>()
                    .ImplementedBy<PosSettlementManager>());
        }
    }
}
