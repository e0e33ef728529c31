/*
 * Sends a batch of short to-do records, each with id, status, execution time and user.
 */
using System.Collections.Generic;
using Garvifen.BusinessObjects.KioskToDo;

namespace Garvifen.BusinessObjects.KioskApi.Contracts.Requests.ToDo
{
    public class UpdateToDosRequest
    {
        public List<ShortKioskToDoItem> Items { get; set; }
    }
}
