/*
 * Registers one pipe server manager component reachable both as IPipeServerManager and as
 * IInitializable, so both services resolve to the same instance.
 */
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;
using Interfaces;
using PipesServerManager;

namespace AppConfigurator.Installers
{
	public class PipesServerManagerInstaller : IWindsorInstaller
	{
		public void Install(IWindsorContainer container, IConfigurationStore store)
		{
			container.Register(
				Component.For<IPipeServerManager, IInitializable>().
					ImplementedBy<PipeServerManager>()
				);
		}
	}
}
