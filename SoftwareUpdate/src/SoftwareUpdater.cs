using System;
using System.Deployment.Application;
using log4net;

namespace SoftwareUpdate
{
    /// <summary>
    /// Updates the installed (ClickOnce) program from its update location, on demand from the
    /// service menu. Each step is handed to the caller's output as a line of text; the new version
    /// runs after the next start.
    /// </summary>
    public class SoftwareUpdater
    {
        private static readonly ILog Logger = LogManager.GetLogger("SoftwareUpdater");

        /// <summary>
        /// Checks for a newer version and installs it. Returns true when a new version was
        /// installed.
        /// </summary>
        public bool UpdateSoftware(Action<string> output)
        {
            if (!ApplicationDeployment.IsNetworkDeployed)
            {
                Report(output, "Програму встановлено не через ClickOnce: оновлення недоступне");
                return false;
            }

            var deployment = ApplicationDeployment.CurrentDeployment;
            Report(output, $"Поточна версія: {deployment.CurrentVersion}");
            Report(output, $"Перевірка оновлень ({deployment.UpdateLocation})...");

            var info = deployment.CheckForDetailedUpdate();
            if (!info.UpdateAvailable)
            {
                Report(output, "Оновлень немає");
                return false;
            }

            Report(output, $"Доступна версія {info.AvailableVersion} ({info.UpdateSizeBytes / 1024} КБ). Завантаження...");
            if (!deployment.Update())
            {
                Report(output, "Оновлення не встановлено");
                return false;
            }

            Report(output, $"Версію {info.AvailableVersion} встановлено. Вона запрацює після перезапуску");
            return true;
        }

        private static void Report(Action<string> output, string message)
        {
            Logger.Info(message);
            output?.Invoke(message + Environment.NewLine);
        }
    }
}
