using System;
using System.Diagnostics;
using System.Threading;
using log4net;

namespace Dispatcher.Helpers
{
    /// <summary>
    /// Keeps the program to one instance per computer: a second start finds the named mutex held
    /// and ends at once, before the Startup event (App.OnStartup calls Make first).
    /// </summary>
    public static class WpfSingleInstance
    {
        private static readonly ILog Logger = LogManager.GetLogger("WpfSingleInstance");
        private static Mutex _mutex;

        public static void Make()
        {
            _mutex = new Mutex(true, @"Global\Terminal.Dispatcher.SingleInstance", out var createdNew);
            if (createdNew)
                return;

            Logger.Warn($"Terminal.Dispatcher вже запущено, процес {Process.GetCurrentProcess().Id} завершується.");
            Environment.Exit(0);
        }
    }
}
