/*
 * Starts and stops helper processes that restart the application or hold off a restart.
 * RunDelayStart makes sure the Windows shell is running. It then either signals a running
 * watchdog, found through a named mutex, or launches RestartWatcher with a delay argument.
 * StopDelayRestart kills every RestartWatcher process. Exit launches RestartWatcher without
 * arguments and then ends the process.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.Linq;
using log4net;

namespace Utilities
{
    public static class RestartHelper
    {
        private static readonly ILog Logger = LogManager.GetLogger("RestartHelper");

        private static string WatchDogMutexName = "TerminalWatchDog";

        private static string RestarterPath
        {
            // The path is built from the current working directory, not from the executable's
            // folder, so it depends on where the process was started.
            get => Environment.CurrentDirectory + @"\Executables\RestartWatcher.exe";
        }

        public static void RunRestartWatcher(int startTimeout)
        {
            // The timeout is passed as the only command-line argument, as decimal text.
            Process.Start(RestarterPath, startTimeout.ToString());
        }

        public static void RunRestartWatcher()
        {
            Process.Start(RestarterPath);
        }

        public static void RunExplorer()
        {
            Process.Start(System.IO.Path.Combine(Environment.GetEnvironmentVariable("windir"), "explorer.exe"));
        }

        public static bool HasActiveExplorerProcess()
        {
            return IsProcessRunning("explorer");
        }

        public static bool IsProcessRunning(string processName)
        {
            Process[] processes = Process.GetProcessesByName(processName);
            return processes.Length > 0;
        }

        public static void RunDelayStart()
        {
            if (! HasActiveExplorerProcess())
            {
                Logger.Info($"В системі не запущено процес Explorer, Запускаємо Explorer.");

                RunExplorer();
            }

            // The two branches are exclusive: a detected watchdog is signalled through
            // HIDHelper.ClickCtrlF2, and RestartWatcher is started only when no watchdog is found.
            if (HasActiveWatchDogInstance())
            {
                Logger.Info($"В системі запущено WatchDog, ставимо його на паузу 30хв.");

                HIDHelper.ClickCtrlF2();
            }
            else
            {
                try
                {
                    Logger.Info($"В системі не запущено запущено WatchDog, запускаємо RestartWatcher на 30хв.");

                    // 1800 is passed to RestartWatcher as its argument; the log line above
                    // describes this as 30 minutes.
                    RunRestartWatcher(1800);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex.Message, ex);
                }
            }
        }

        public static void StopDelayRestart()
        {
            try
            {
                if (IsProcessRunning("RestartWatcher"))
                {
                    Logger.Info($"В системі запущено RestartWatcher. Зупиняємо процес...");

                    var restartProcesses = Process.GetProcessesByName("RestartWatcher");
                    // The process list is queried again because a process may exit between the
                    // check above and this call.
                    if (restartProcesses == null || !restartProcesses.Any())
                        return;

                    foreach (var process in restartProcesses)
                    {
                        if (process == null)
                            continue;
                        // An exception from Kill, for example for a process that has already
                        // exited, ends the loop and is logged below.
                        process.Kill();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
            }
        }

        public static void Exit(int exitCode)
        {
            // RestartWatcher must be started first because Environment.Exit does not return.
            RunRestartWatcher();
            Environment.Exit(exitCode);
        }

        private static bool HasActiveWatchDogInstance()
        {
            try
            {
                // Only the existence of the named mutex is checked: the handle is closed at once
                // and the mutex is never acquired. Exceptions other than
                // WaitHandleCannotBeOpenedException, such as access denied, reach the caller.
                var appMutex = Mutex.OpenExisting(WatchDogMutexName);
                appMutex.Close();
                return true;
            }
            catch (WaitHandleCannotBeOpenedException)
            {
                return false;
            }
        }
    }
}
