using System;

namespace Interfaces.DB
{
    public interface IDBLogsManager
    {
        /// <summary>
        /// Takes a single date, from, that bounds which log entries are deleted.
        /// </summary>
        void DeleteLogsEntry(DateTime from);
    }
}
