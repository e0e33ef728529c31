using System;
using System.Windows;
using log4net;

namespace Utilities
{
    /// <summary>Ends the dispatcher with an exit code that tells App what to do next.</summary>
    public static class DispatcherController
    {
        private static readonly ILog Logger = LogManager.GetLogger("DispatcherController");

        /// <param name="reason">The exit code.</param>
        /// <param name="waitForUi">true: the shutdown is queued on the UI thread; false: it runs at once.</param>
        public static void ShutdownDispatcher(ExitReason reason, bool waitForUi = false)
        {
            Logger.Info($"Завершення роботи Terminal.Dispatcher, причина: {reason}.");
            var application = Application.Current;
            if (application == null)
            {
                Environment.Exit((int)reason);
                return;
            }

            Action shutdown = () => application.Shutdown((int)reason);
            if (waitForUi)
                application.Dispatcher.BeginInvoke(shutdown);
            else
                application.Dispatcher.Invoke(shutdown);
        }
    }
}
