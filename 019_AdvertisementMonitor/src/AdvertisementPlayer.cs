using System;
using System.Windows;
using Garvifen.BusinessObjects.Enums;
using Interfaces;
using log4net;
using SettingsConfig;
using Utilities;

namespace AdvertisementMonitor
{
    /// <summary>
    /// Opens the advertisement window on the second monitor at start-up when
    /// UISettings.AdvertisementPlayerEnabled is set, and closes it at shut-down. The window is made
    /// on the application's UI thread without waiting for it, so a start-up pass that blocks the
    /// UI thread does not deadlock.
    /// </summary>
    public class AdvertisementPlayer : IAdvertisementPlayer, IInitializable
    {
        private static readonly ILog Logger = LogManager.GetLogger("AdvertisementPlayer");

        private MediaPlayerWindow _window;

        public InitializePriority InitPriority => InitializePriority.Ui;

        public bool IsInitialized { get; private set; }

        public bool Initialize()
        {
            var settings = DependencyManager.Resolve<SettingsManager>()?.Settings;
            var dispatcher = Application.Current?.Dispatcher;
            IsInitialized = true;
            if (settings == null || !settings.UISettings.AdvertisementPlayerEnabled || dispatcher == null)
                return true;

            dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    _window = new MediaPlayerWindow();
                    _window.Show();
                }
                catch (Exception e)
                {
                    Logger.Error(e);
                }
            }));
            return true;
        }

        public void Uninitialize()
        {
            IsInitialized = false;
            var window = _window;
            _window = null;
            window?.Dispatcher.BeginInvoke(new Action(window.Close));
        }
    }
}
