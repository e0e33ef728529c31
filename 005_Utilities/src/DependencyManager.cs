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

        public static T Resolve<T>()
        {
            return Container.Resolve<T>();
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
