using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;
using DeviceManager.Builders;
using DeviceManager.Dispensers;
using DeviceManager.SearchManagers;
using Interfaces;
using Interfaces.Device;
using Interfaces.Device.Builders;
using Interfaces.Device.Dispenser;
using Interfaces.Device.Dispenser.CVD;

namespace AppConfigurator.Installers
{
    public class DispenserInstaller : IWindsorInstaller
    {
        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            container.Register(
                Component.For<ICVDDispenser>().ImplementedBy<CVDDispenser.CVDDispenser>());

            // Forward makes one component serve both builder interfaces, so code asking for either
            // one gets CVDDispenserBuilder.
            container.Register(
                Component.For<IComPortDeviceBuilder<ICVDDispenser>>()
                    .Forward<IDeviceBuilder<ICVDDispenser>>()
                    .ImplementedBy<CVDDispenserBuilder>());

            // Forwarded to IInitializable so the search manager joins the initializables. Under
            // Windsor's default singleton lifestyle that is the same instance served as
            // IDeviceSearchManager.
            container.Register(
                Component.For<IDeviceSearchManager<ICVDDispenser>>()
                    .Forward<IInitializable>()
                    .ImplementedBy<ComDeviceSearchManager<ICVDDispenser>>());

            container.Register(
                Component.For<IDispenserManager>()
                    .ImplementedBy<CVDDispenserManager>());
        }
    }
}
