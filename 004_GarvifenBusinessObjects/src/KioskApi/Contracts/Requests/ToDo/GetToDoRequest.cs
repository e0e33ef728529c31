using System.Collections.Generic;

namespace Garvifen.BusinessObjects.KioskApi.Contracts.Requests.ToDo
{
    /// <summary>
    /// Класс-запрос отправляемый в качестве параметра при получении действий у банкомата
    /// </summary>
    public class GetToDoRequest
    {
        /// <summary>
        /// The property name, spelling included, is the serialized key. Renaming it changes the
        /// contract.
        /// </summary>
        public List<long> AvailiablesToDos { get; set; }
    }
}
