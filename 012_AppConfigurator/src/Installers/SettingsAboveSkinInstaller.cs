/*
 * Registers two implementations of ISettingAboveSkin with the container under the same service.
 */
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;
using GenericSkin.Interfaces;
using GenericSkin.Skins.SettingsAboveSkin;

namespace AppConfigurator.Installers
{
    class SettingsAboveSkinInstaller : IWindsorInstaller
    {
        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            // DefaultSettings is registered first, so it is what a single Resolve of
            // ISettingAboveSkin returns; BlueGroupButtons is reached only when all implementations
            // are resolved.
            container.Register(
               Component.For<ISettingAboveSkin>().
                   ImplementedBy<DefaultSettings>());

            container.Register(
               Component.For<ISettingAboveSkin>().
                   ImplementedBy<BlueGroupButtons>());
        }
    }
}
