using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;
using GenericSkin.Skins;
using GenericSkin.Interfaces;

namespace AppConfigurator.Installers
{
    public class SkinsInstaller : IWindsorInstaller
    {
        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            // Every skin of GenericSkin; SkinManager picks among them by name.
            container.Register(
                Classes.FromAssemblyContaining<SkinBase>().
                    BasedOn<ISkin>().
                    WithServiceBase());
        }
    }
}
