using System.Collections.Generic;
using Garvifen.BusinessObjects.KioskToDo;

namespace Interfaces.DB
{
    /// <summary>
    /// The kiosk's to-do list (tasks for the engineer), kept in the database and synced with the server.
    /// </summary>
    public interface IDBToDos
    {
        List<long> GetActiveKioskToDoIds();

        void UpsertKioskToDo(KioskToDoItem toDo);

        List<ShortKioskToDoItem> GetToDosToSend();

        void MarkKioskToDoAsSent(long toDoId);
    }
}
