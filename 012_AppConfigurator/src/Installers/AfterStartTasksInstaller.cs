/*
 * Registers the runner of post-start work with Windsor, exposed both as IAfterStartTasks and as
 * IInitializable, plus two tasks under the shared IAfterStartTask service.
 */
using AfterStartTasks;
using AfterStartTasks.Tasks;
using AppConfigurator.Loaders;
using Castle.Core;
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;
using DeviceManager;
using Interfaces;
using Interfaces.AfterStartTasks;
using Interfaces.NewFolder1;

namespace AppConfigurator.Installers
{
	public class AfterStartTasksInstaller : IWindsorInstaller
	{
		public void Install(IWindsorContainer container, IConfigurationStore store)
		{
			container.Register(
				Component.For<IAfterStartTasks, Interfaces.IInitializable>().
					ImplementedBy<AfterStartTasksRuner>()
				);

			// Both tasks share one service, so a single Resolve yields only the first registered;
			// all of them must be resolved together to reach both.
			container.Register(
				Component.For<IAfterStartTask>().
					ImplementedBy<SetDisplayResolution>()
				);

            container.Register(
				Component.For<IAfterStartTask>().
					ImplementedBy<MultimediaLoader>()
				);
		}
	}
}
