using System;
using System.Diagnostics;
using log4net;

namespace Utilities.RunProcessHelpers
{
    /// <summary>
    /// Starts outside programs for the service menu.
    /// </summary>
    public static class ProcessHelper
    {
        private static readonly ILog Logger = LogManager.GetLogger("ProcessHelper");

        /// <summary>Opens the address in the default browser; false when it could not be started.</summary>
        public static bool OpenUrl(string url)
        {
            try
            {
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
                return true;
            }
            catch (Exception exception)
            {
                Logger.Error($"Не вдалося відкрити {url}", exception);
                return false;
            }
        }
    }
}
