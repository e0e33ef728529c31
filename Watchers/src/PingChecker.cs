using System;
using System.Net.NetworkInformation;
using System.Threading;
using Interfaces.Watchers;
using log4net;
using SettingsConfig;

namespace Watchers
{
    /// <summary>
    /// When NetworkSettings.EnablePingCheck is on, pings the kiosk API host every
    /// PingCheckInterval seconds and logs a lost connection.
    /// </summary>
    public class PingChecker : IPingChecker, IDisposable
    {
        private static readonly ILog Logger = LogManager.GetLogger("PingChecker");
        private readonly SettingsManager _settingsManager;
        private readonly Timer _timer;

        public PingChecker(SettingsManager settingsManager)
        {
            _settingsManager = settingsManager;
            var settings = settingsManager.Settings?.NetworkSettings;
            if (settings != null && settings.EnablePingCheck)
                _timer = new Timer(_ => Check(), null, TimeSpan.Zero, TimeSpan.FromSeconds(settings.PingCheckInterval));
        }

        private void Check()
        {
            try
            {
                var host = new Uri(_settingsManager.Settings.NetworkSettings.KioskApiURL).Host;
                using (var ping = new Ping())
                {
                    var reply = ping.Send(host, 5000);
                    if (reply?.Status != IPStatus.Success)
                        Logger.WarnFormat("Ping {0}: {1}", host, reply?.Status);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
            }
        }

        public void Dispose()
        {
            _timer?.Dispose();
        }
    }
}
