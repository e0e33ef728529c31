using System;
using Garvifen.BusinessObjects.Enums;
using Interfaces;
using Interfaces.Modules;
using log4net;

namespace Garvifen.Dispatcher.Infrastructure.Providers.Implementations
{
    /// <summary>
    /// Asks the server for the date of the last technical inspection and keeps the last answer.
    /// </summary>
    public class TODataProvider : ITODataProvider, IInitializable
    {
        private static readonly ILog Logger = LogManager.GetLogger("TODataProvider");
        private readonly IConnectionManager _connectionManager;
        private DateTime? _lastToDate;

        public TODataProvider(IConnectionManager connectionManager)
        {
            _connectionManager = connectionManager;
        }

        public InitializePriority InitPriority => InitializePriority.None;

        public bool IsInitialized { get; private set; }

        public bool Initialize()
        {
            return IsInitialized = true;
        }

        public void Uninitialize()
        {
            IsInitialized = false;
        }

        public void LoadLastToDate(Action<DateTime?> cached, Action<DateTime?> loaded)
        {
            // The cached date, possibly null, is reported first, before the server call.
            cached?.Invoke(_lastToDate);
            DateTime? date = null;
            try
            {
                // A null answer or a failure keeps the previous cache, and loaded then gets null.
                date = _connectionManager.UpdatesService?.GetKioskToInfoZip()?.LastTODate;
                if (date != null)
                    _lastToDate = date;
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
            }

            loaded?.Invoke(date);
        }

        public void ForceUpdate()
        {
            // Only clears the cache; the next LoadLastToDate reports null as cached until the
            // server answers with a date.
            _lastToDate = null;
        }
    }
}
