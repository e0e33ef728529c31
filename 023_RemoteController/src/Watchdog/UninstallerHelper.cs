using System;
using System.Diagnostics;
using Microsoft.Win32;

namespace WatchdogReinstaller.ClickOnceUninstaller
{
    public static class UninstallerHelper
    {
        private const string UninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";

        /// <summary>
        /// Runs the uninstall command of the ClickOnce application with that display name.
        /// Returns true when no such application is installed.
        /// </summary>
        public static bool Unistall(string displayName, Action<string> log)
        {
            using (var root = Registry.CurrentUser.OpenSubKey(UninstallKey))
            {
                if (root == null)
                    return true;
                foreach (var name in root.GetSubKeyNames())
                {
                    using (var key = root.OpenSubKey(name))
                    {
                        // Only an exact, case-sensitive DisplayName match counts; subkeys that
                        // cannot be opened or have no DisplayName are skipped.
                        if (!string.Equals(key?.GetValue("DisplayName") as string, displayName, StringComparison.Ordinal))
                            continue;
                        var uninstall = key.GetValue("UninstallString") as string;
                        if (string.IsNullOrEmpty(uninstall))
                            continue;
                        log?.Invoke($"Uninstall {displayName}: {uninstall}");
                        // The text before the first space is the program and the rest its
                        // arguments; with no space the whole string runs without arguments.
                        var split = uninstall.IndexOf(' ');
                        using (var process = Process.Start(split > 0 ? uninstall.Substring(0, split) : uninstall, split > 0 ? uninstall.Substring(split + 1) : string.Empty))
                            process?.WaitForExit(60000);
                        return false;
                    }
                }
            }
            return true;
        }
    }
}
