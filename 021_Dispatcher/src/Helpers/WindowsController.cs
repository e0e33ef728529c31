using System.Diagnostics;

namespace Dispatcher.Helpers
{
    /// <summary>
    /// Restarts or shuts down Windows through the system's shutdown command; force closes the
    /// programs that would hold the session open.
    /// </summary>
    public static class WindowsController
    {
        public static void ExitWindows(RestartOptions option, bool force = false)
        {
            var arguments = (option == RestartOptions.Reboot ? "/r" : "/s") + " /t 0" + (force ? " /f" : string.Empty);
            Process.Start(new ProcessStartInfo("shutdown", arguments) { CreateNoWindow = true, UseShellExecute = false });
        }
    }
}
