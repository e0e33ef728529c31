using System;
using System.Diagnostics;
using System.Threading;

namespace WindowsHelper
{
    public static class WindowManager
    {
        /// <summary>
        /// Waits up to timeoutSeconds until a process of that name runs; with closeIt the
        /// application the installer started is closed again, so it can be renamed first.
        /// </summary>
        public static bool WaitForInstaller(int timeoutSeconds, string processName, bool closeIt)
        {
            var deadline = DateTime.Now.AddSeconds(timeoutSeconds);
            while (DateTime.Now < deadline)
            {
                var processes = Process.GetProcessesByName(processName);
                if (processes.Length > 0)
                {
                    if (closeIt)
                    {
                        foreach (var process in processes)
                            process.CloseMainWindow();
                    }
                    return true;
                }
                Thread.Sleep(1000);
            }
            return false;
        }
    }
}
