using System;
using log4net;
using Utilities;

namespace Dispatcher.Helpers
{
    /// <summary>
    /// Follows the connection manager's ConnectionBroken and ConnectionEstablished events (App.Start
    /// subscribes them): logs when the link to the server went down and for how long, and reloads
    /// the start page, which shows whether the kiosk can take payments, when the state changes
    /// while it is shown.
    /// </summary>
    public class ConnectionBrokenWatcher
    {
        private static readonly ILog Logger = LogManager.GetLogger("ConnectionBrokenWatcher");

        private DateTime? _brokenSince;

        public bool IsConnectionBroken => _brokenSince.HasValue;

        public void Current_ConnectionBroken(object sender, EventArgs e)
        {
            if (_brokenSince.HasValue)
                return;

            _brokenSince = DateTime.Now;
            Logger.Warn("З'єднання з сервером втрачено.");
            ReloadStartPage();
        }

        public void Current_ConnectionEstablished(object sender, EventArgs e)
        {
            if (!_brokenSince.HasValue)
                return;

            Logger.Info($"З'єднання з сервером відновлено, перерва {DateTime.Now - _brokenSince.Value:hh\\:mm\\:ss}.");
            _brokenSince = null;
            ReloadStartPage();
        }

        private static void ReloadStartPage()
        {
            Run.BeginInvokeOnUiThread(null, () =>
            {
                if (UIDispatcher.IsStartPage)
                    UIDispatcher.LoadStartPage();
            });
        }
    }
}
