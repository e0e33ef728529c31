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
            // Every skin of GenericSkin, one per name: SkinManager and the skin command pick among
            // them by name, and MinevikSkinOld bears MinevikSkin's name.
            container.Register(
                Classes.FromAssemblyContaining<SkinBase>().
                    BasedOn<ISkin>().
                    Unless(t => t == typeof(MinevikSkinOld)).
                    WithServiceBase());
        }
    }
}
