using System;
using System.Net.NetworkInformation;
using System.Threading;
using Garvifen.BusinessObjects.Enums;
using Interfaces;
using Interfaces.Watchers;
using log4net;
using SettingsConfig;

namespace Watchers
{
    /// <summary>
    /// When NetworkSettings.EnablePingCheck is on, pings the kiosk API host every
    /// PingCheckInterval seconds, from the start-up pass on, and logs a lost connection.
    /// </summary>
    public class PingChecker : IPingChecker, IInitializable, IDisposable
    {
        private static readonly ILog Logger = LogManager.GetLogger("PingChecker");
        private readonly SettingsManager _settingsManager;
        private Timer _timer;

        public PingChecker(SettingsManager settingsManager)
        {
            _settingsManager = settingsManager;
        }

        public InitializePriority InitPriority => InitializePriority.NotDefined;

        public bool IsInitialized { get; private set; }

        public bool Initialize()
        {
            var settings = _settingsManager.Settings?.NetworkSettings;
            if (settings != null && settings.EnablePingCheck)
                _timer = new Timer(_ => Check(), null, TimeSpan.Zero, TimeSpan.FromSeconds(settings.PingCheckInterval));
            return IsInitialized = true;
        }

        public void Uninitialize()
        {
            IsInitialized = false;
            Dispose();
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
