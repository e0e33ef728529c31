using System;

namespace Utilities.Evaluation
{
    /// <summary>
    /// The kiosk's client-evaluation settings as the interface uses them. Reload tells the
    /// interface that new settings were stored, so it reads them again before the next client.
    /// </summary>
    public static class TerminalEvaluationHelper
    {
        /// <summary>Raised by Reload.</summary>
        public static event EventHandler Reloaded;

        public static void Reload()
        {
            Reloaded?.Invoke(null, EventArgs.Empty);
        }
    }
}
