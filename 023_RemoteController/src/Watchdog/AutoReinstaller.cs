using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace AutoReinstallerLibrary
{
    /// <summary>Installs the watchdog, a ClickOnce application, from the address the server gives.</summary>
    public static class AutoReinstaller
    {
        /// <summary>Starts the ClickOnce installer; true when it started within waitSeconds.</summary>
        public static bool Install(string installUrl, int waitSeconds)
        {
            if (string.IsNullOrEmpty(installUrl))
                return false;
            using (var process = Process.Start(new ProcessStartInfo("rundll32.exe", "dfshim.dll,ShOpenVerbApplication " + installUrl) { UseShellExecute = false }))
            {
                return process != null && (process.WaitForExit(waitSeconds * 1000) ? process.ExitCode == 0 : true);
            }
        }

        /// <summary>Gives the Start-menu shortcut of the new watchdog the name the old one had.</summary>
        public static void RenameShortcutWatchdog()
        {
            var shortcut = Helpers.FindShortcuts().FirstOrDefault(x => Path.GetFileNameWithoutExtension(x) == "WatchDog");
            if (shortcut == null)
                return;
            var target = Path.Combine(Path.GetDirectoryName(shortcut), "Watchdog" + Path.GetExtension(shortcut));
            if (File.Exists(target))
                File.Delete(target);
            File.Move(shortcut, target);
        }
    }

    public static class Helpers
    {
        /// <summary>Windows XP takes its own installer.</summary>
        public static string GetWatchdogInstallUrl(string winXpInstallUrl, string winInstallUrl)
        {
            return Environment.OSVersion.Version.Major < 6 ? winXpInstallUrl : winInstallUrl;
        }

        /// <summary>More than one watchdog shortcut is installed.</summary>
        public static bool CheckInstalledMultipleWatchdogs()
        {
            return FindShortcuts().Length > 1;
        }

        /// <summary>Starts the installed watchdog through its shortcut; true when one was found.</summary>
        public static bool RunWatchdog()
        {
            var shortcut = FindShortcuts().FirstOrDefault();
            if (shortcut == null)
                return false;
            Process.Start(shortcut);
            return true;
        }

        internal static string[] FindShortcuts()
        {
            var programs = Environment.GetFolderPath(Environment.SpecialFolder.Programs);
            if (string.IsNullOrEmpty(programs) || !Directory.Exists(programs))
                return new string[0];
            return Directory.GetFiles(programs, "*.appref-ms", SearchOption.AllDirectories)
                .Where(x => string.Equals(Path.GetFileNameWithoutExtension(x), "Watchdog", StringComparison.OrdinalIgnoreCase))
                .ToArray();
        }
    }
}
