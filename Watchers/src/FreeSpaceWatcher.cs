using System;
using System.IO;
using Interfaces;
using log4net;

namespace Watchers
{
    /// <summary>
    /// Measures the free space of the drive the program runs from on every HasError read.
    /// </summary>
    public class FreeSpaceWatcher : IFreeSpaceWatcher
    {
        private static readonly ILog Logger = LogManager.GetLogger("FreeSpaceWatcher");

        public long MinimumLimit { get; } = 100L * 1024 * 1024;

        public long LastFreeSpace { get; private set; } = -1;

        public bool HasError
        {
            get
            {
                try
                {
                    LastFreeSpace = new DriveInfo(Path.GetPathRoot(AppDomain.CurrentDomain.BaseDirectory)).AvailableFreeSpace;
                }
                catch (Exception ex)
                {
                    Logger.Error(ex.Message, ex);
                }

                return LastFreeSpace >= 0 && LastFreeSpace < MinimumLimit;
            }
        }
    }
}
