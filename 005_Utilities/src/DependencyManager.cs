using System.Collections.Generic;
using Castle.Windsor;

namespace Utilities
{
    /// <summary>
    /// Static access to the container that AppConfigurator's DependencyConfigurator builds and
    /// hands over through Container.
    /// </summary>
    public static class DependencyManager
    {
        public static IWindsorContainer Container { get; set; }

        /// <summary>
        /// The component registered for T; default (null) when none is registered, which callers test for.
        /// </summary>
        public static T Resolve<T>()
        {
            return Container.Kernel.HasComponent(typeof(T)) ? Container.Resolve<T>() : default(T);
        }

        /// <summary>
        /// Every component registered for the service T.
        /// </summary>
        public static IEnumerable<T> DependenciesOfType<T>()
        {
            return Container.ResolveAll<T>();
        }
    }
}
