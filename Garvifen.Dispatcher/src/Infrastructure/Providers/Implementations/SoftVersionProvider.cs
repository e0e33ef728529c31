using System;
using System.Diagnostics;
using System.Linq;
using Garvifen.BusinessObjects.Enums;
using Interfaces;
using log4net;

namespace Garvifen.Dispatcher.Infrastructure.Providers.Implementations
{
    /// <summary>
    /// Reads the version of the running watchdog process ("WatchDog", formerly "Watchdog").
    /// </summary>
    public class SoftVersionProvider : ISoftVersionProvider, IInitializable
    {
        private static readonly ILog Logger = LogManager.GetLogger("SoftVersionProvider");
        private static readonly string[] WatchdogNames = { "WatchDog", "Watchdog" };

        public InitializePriority InitPriority => InitializePriority.None;

        public bool IsInitialized { get; private set; }

        public bool Initialize()
        {
            Logger.Info($"Watchdog: {GetWatchdogVersionToShow(out _) ?? "-"}");
            return IsInitialized = true;
        }

        public void Uninitialize()
        {
            IsInitialized = false;
        }

        public string GetWatchdogVersionToShow(out bool isActual)
        {
            string version = null;
            try
            {
                // The first running process under either name is used, with the names tried in the
                // listed order.
                var process = WatchdogNames.SelectMany(Process.GetProcessesByName).FirstOrDefault();
                // Reading MainModule can throw for a process of another bitness or without access;
                // the catch leaves the version null.
                version = process?.MainModule?.FileVersionInfo.FileVersion;
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
            }

            // isActual only means a version was read, not that it is current.
            isActual = version != null;
            return version;
        }
    }
}
