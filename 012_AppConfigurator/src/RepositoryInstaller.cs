/*
 * Registers the repositories, language context, advertisement, printing and watcher components
 * with the Windsor container, each under its interface. Apart from the group dictionary, which is
 * marked singleton explicitly, all rely on Windsor's default lifestyle, which is also singleton.
 * The advertisement player and ping checker are additionally forwarded as IInitializable, so they
 * resolve alongside the other components that expose that service.
 */
using AdvertisementMonitor;
using AfterStartTasks;
using AfterStartTasks.Tasks;
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;
using Interfaces;
using Interfaces.AfterStartTasks;
using Interfaces.DB;
using Interfaces.Language;
using Interfaces.Printers;
using Interfaces.Repository;
using Interfaces.ServiceGroup;
using Interfaces.UI;
using Interfaces.Watchers;
using PrintersManager;
using Repositories;
using Repositories.Cache;
using Repositories.Group;
using Repositories.Image;
using Repositories.Language;
using Watchers;

namespace AppConfigurator
{
	public class RepositoryInstaller : IWindsorInstaller
    {
        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            container.Register(
                Component.For<ICachedImageRepository>().ImplementedBy<CachedImageRepository>());
            container.Register(
                Component.For<IZalletiaImageRepository>().ImplementedBy<ZalletiaImageRepository>());
            container.Register(
                Component.For<ILanguageContext>().ImplementedBy<LanguageContext>());
            container.Register(
                Component.For<IGroupDictionary>().ImplementedBy<XmlGroupDictionary>().LifestyleSingleton());
            // Forward adds IInitializable as a second service of the same component, so both
            // interfaces resolve to one AdvertisementPlayer.
            container.Register(
                Component.For<IAdvertisementPlayer>().Forward<IInitializable>().ImplementedBy<AdvertisementPlayer>());
			container.Register(
				Component.For<IAdProvider>().ImplementedBy<AdProvider>());
            container.Register(
                Component.For<IFreeSpaceWatcher>().ImplementedBy<FreeSpaceWatcher>());
            container.Register(
                Component.For<ICheckPrint>().ImplementedBy<CheckPrint>());
            container.Register(
                Component.For<IXmlCheckPrint>().ImplementedBy<XmlCheckPrint>());
            container.Register(
                Component.For<IWorkChecker>().ImplementedBy<WorkChecker>());
            // PingChecker is named with its namespace; as with the player, IPingChecker and
            // IInitializable share one instance.
            container.Register(
                Component.For<IPingChecker>().Forward<IInitializable>().ImplementedBy<Watchers.PingChecker>());
        }
    }
}
