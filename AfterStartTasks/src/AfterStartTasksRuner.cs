using System;
using System.Linq;
using Garvifen.BusinessObjects.Enums;
using Interfaces;
using Interfaces.AfterStartTasks;
using Interfaces.NewFolder1;
using log4net;
using Utilities;

namespace AfterStartTasks
{
    /// <summary>
    /// Runs every registered IAfterStartTask once all other modules are initialized, and stops
    /// them again at shutdown. A failing task is logged and does not keep the others from running.
    /// </summary>
    public class AfterStartTasksRuner : IAfterStartTasks, IInitializable
    {
        private static readonly ILog Logger = LogManager.GetLogger("AfterStartTasks");
        private IAfterStartTask[] _tasks = new IAfterStartTask[0];

        public InitializePriority InitPriority => InitializePriority.Last;

        public bool IsInitialized { get; private set; }

        public bool Initialize()
        {
            _tasks = DependencyManager.DependenciesOfType<IAfterStartTask>().ToArray();
            foreach (var task in _tasks)
                Try(task, task.Run);
            return IsInitialized = true;
        }

        public void Uninitialize()
        {
            foreach (var task in _tasks)
                Try(task, task.Stop);
            IsInitialized = false;
        }

        private static void Try(IAfterStartTask task, Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                Logger.Error($"{task.GetType().Name}: {ex.Message}", ex);
            }
        }
    }
}
