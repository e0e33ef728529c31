using Interfaces;
using log4net;

namespace Watchers
{
    /// <summary>
    /// Called on every pass of the background senders: reports a terminal that can no longer
    /// work because its disk is full.
    /// </summary>
    public class WorkChecker : IWorkChecker
    {
        private static readonly ILog Logger = LogManager.GetLogger("WorkChecker");
        private readonly IFreeSpaceWatcher _freeSpaceWatcher;

        public WorkChecker(IFreeSpaceWatcher freeSpaceWatcher)
        {
            _freeSpaceWatcher = freeSpaceWatcher;
        }

        public void CheckIfTerminalIsWorking()
        {
            if (_freeSpaceWatcher.HasError)
                Logger.ErrorFormat("Недостатньо місця на диску: {0} КБ, мінімум {1} КБ",
                                   _freeSpaceWatcher.LastFreeSpace / 1024L, _freeSpaceWatcher.MinimumLimit / 1024L);
        }
    }
}
