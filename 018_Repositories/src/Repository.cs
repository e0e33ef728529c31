/*
 * Abstract base for repositories as WPF DependencyObjects sharing one static logger.
 */
using log4net;
using System.Windows;

namespace Repositories
{
    public abstract class Repository : DependencyObject
    {
        protected static ILog Logger = LogManager.GetLogger("RepositoryLogger");

        protected Repository()
        {
        }
    }
}
