/*
 * Fetches kiosk to-do items for a GetToDoRequest and sends updates through SentToDos, which
 * returns nothing.
 */
using System.Collections.Generic;
using Garvifen.BusinessObjects.KioskApi.Contracts.Requests.ToDo;
using Garvifen.BusinessObjects.KioskToDo;

namespace Interfaces.Network.Clients
{
    public interface IToDoService
    {
        List<KioskToDoItem> GetKioskToDoItems(GetToDoRequest request);
        void SentToDos(UpdateToDosRequest request);
    }
}
