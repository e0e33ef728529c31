/*
 * Registers two bar-code scanner families, each as a device, a builder and a search manager. The
 * Mindeo scanner is wired to a COM-port builder and a ComDeviceSearchManager. The Newland scanner,
 * exposed as the general IBarcodeReader, uses an auto-search builder and an
 * AutoSearchDeviceManager.
 */
namespace AppConfigurator
{
    using BarcodeReader.Mindeo;
    using BarcodeReader.Newland;
    using Castle.MicroKernel.Registration;
    using Castle.MicroKernel.SubSystems.Configuration;
    using Castle.Windsor;
    using Interfaces;
    using Interfaces.BarcodeReader;
    using Interfaces.Device;
    using Interfaces.Device.Builders;
    using DeviceManager.Builders;
    using DeviceManager.SearchManagers;

    /// <summary>
    /// Класс регистрации сканера штриход-кодов.
    /// </summary>
    public class BarcodeReaderInstaller : IWindsorInstaller
    {
        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            container.Register(
                Component.For<IMindeoBarcodeReader>().ImplementedBy<MindeoBarcodeReader>());

            // Forward makes one builder instance answer both the COM-port builder interface and
            // the generic IDeviceBuilder for the same device type.
            container.Register(
                Component.For<IComPortDeviceBuilder<IMindeoBarcodeReader>>()
                    .Forward<IDeviceBuilder<IMindeoBarcodeReader>>()
                    .ImplementedBy<MindeoBarcodeReaderBuilder>());

            // Forwarding the search manager to IInitializable puts it among the modules that
            // DependencyConfigurator initializes at startup and uninitializes at shutdown.
            container.Register(
                Component.For<IDeviceSearchManager<IMindeoBarcodeReader>>()
                    .Forward<IInitializable>()
                    .ImplementedBy<ComDeviceSearchManager<IMindeoBarcodeReader>>());

            container.Register(
                Component.For<IBarcodeReader>().ImplementedBy<NewlandReader>());

            container.Register(
                Component.For<IAutoSearchDeviceBuilder<IBarcodeReader>>()
                    .Forward<IDeviceBuilder<IBarcodeReader>>()
                    .ImplementedBy<BarcodeReaderBuilder>());

            container.Register(
                Component.For<IDeviceSearchManager<IBarcodeReader>>()
                    .Forward<IInitializable>()
                    .ImplementedBy<AutoSearchDeviceManager<IBarcodeReader>>());
        }
    }
}
