using System;

namespace Garvifen.Dispatcher.Infrastructure.Providers
{
    /// <summary>
    /// Date of the terminal's last technical inspection (TO), as the server knows it.
    /// </summary>
    public interface ITODataProvider
    {
        /// <summary>
        /// Calls cached with the date known so far (null if none), then loaded with the server's
        /// date (null when the server can't be asked).
        /// </summary>
        void LoadLastToDate(Action<DateTime?> cached, Action<DateTime?> loaded);

        /// <summary>
        /// Forgets the date known so far, so the next load shows the server's date only.
        /// </summary>
        void ForceUpdate();
    }
}
