using System.Collections.Generic;
using System.Linq;
using Garvifen.BusinessObjects.KioskApi.Contracts.Requests.ToDo;
using Interfaces.DB;
using Interfaces.KioskToDo;
using Interfaces.Modules;
using log4net;
using Utilities;

namespace Garvifen.Terminal.Modules
{
    /// <summary>
    /// Syncs the kiosk's to-do list: LoadToDos asks the server for the tasks, telling it which ones
    /// the kiosk already holds, and stores what comes back; SendToDosToServer reports the tasks
    /// whose status changed and marks them sent.
    /// </summary>
    public class ToDoManager : IToDoManager
    {
        private static readonly ILog Logger = LogManager.GetLogger("ToDoManager");

        private static IDBToDos Db => DependencyManager.Resolve<IDBToDos>();

        private static IConnectionManager ConnectionManager => DependencyManager.Resolve<IConnectionManager>();

        public void LoadToDos()
        {
            var items = ConnectionManager.ToDoService.GetKioskToDoItems(new GetToDoRequest { AvailiablesToDos = Db.GetActiveKioskToDoIds() });
            foreach (var item in items ?? Enumerable.Empty<Garvifen.BusinessObjects.KioskToDo.KioskToDoItem>())
                Db.UpsertKioskToDo(item);
            Logger.Info($"Отримано завдань: {items?.Count ?? 0}");
        }

        public void SendToDosToServer()
        {
            var toSend = Db.GetToDosToSend();
            if (toSend == null || toSend.Count == 0)
                return;

            ConnectionManager.ToDoService.SentToDos(new UpdateToDosRequest { Items = toSend });
            foreach (var item in toSend)
                Db.MarkKioskToDoAsSent(item.ToDoId);
            Logger.Info($"Надіслано завдань: {toSend.Count}");
        }
    }
}
