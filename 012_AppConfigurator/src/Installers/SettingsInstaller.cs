using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;
using SettingsConfig;

namespace AppConfigurator.Installers
{
    public class SettingsInstaller : IWindsorInstaller
    {
        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            // The process-wide settings, already read from disk by SettingsManagerContainer.
            container.Register(
                Component.For<SettingsManager>().
                    Instance(SettingsManagerContainer.SettingsManager));
        }
    }
}
