using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;
using Interfaces.Printers;
using PrintersManager;

namespace AppConfigurator.Installers
{
    public class PrintersInstaller : IWindsorInstaller
    {
        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            container.Register(
                Component.For<IPrinterFactory>().
                    ImplementedBy<PrinterFactory>());

            // InstalledPrinterProvider is the class nested in DependencyConfigurator. The
            // container builds it like any other component and resolves its constructor
            // dependencies.
            container.Register(
                Component.For<IInstalledPrinterProvider>().
                    ImplementedBy<DependencyConfigurator.InstalledPrinterProvider>());
        }
    }
}
