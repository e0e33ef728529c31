using System;
using Garvifen.BusinessObjects.Kiosk;
using Garvifen.TerminalServer.UpdatesService;
using Interfaces.DB;
using log4net;
using Utilities;

namespace RemoteController.ExecuteQuery
{
    /// <summary>
    /// Runs the SQL that the server put in the command's RawArgs on the kiosk's database. The
    /// result goes back to the server in the command's message, which the caller sends as the
    /// command's status: a SELECT's rows as CSV, for any other statement the rows it changed.
    /// </summary>
    internal class ExecuteQueryLogic
    {
        private static readonly ILog Logger = LogManager.GetLogger("RemoteController");

        private readonly KioskCommand _command;
        private readonly IUpdatesService _client;

        public ExecuteQueryLogic(KioskCommand command, IUpdatesService client)
        {
            _command = command;
            _client = client;
        }

        public void Execute()
        {
            if (_command == null)
                throw new ArgumentNullException(nameof(_command));

            var query = _command.RawArgs?.Trim();
            if (string.IsNullOrEmpty(query))
                throw new ArgumentException("Не задано текст запиту.");

            var database = DependencyManager.Resolve<IExecuteQuery>();
            if (database == null)
                throw new InvalidOperationException("Модуль БД не знайдено.");

            Logger.Info("Виконання запиту: " + query);
            if (query.StartsWith("select", StringComparison.OrdinalIgnoreCase))
            {
                _command.ErrorMessage = database.ExecuteSelectQuery(query);
            }
            else
            {
                _command.ErrorMessage = $"Змінено рядків: {database.ExecuteOtherQuery(query)}";
            }

            _command.ExecutedSuccess = true;
        }
    }
}
