using System;

namespace Interfaces.DB
{
    /// <summary>
    /// The event log as the events sender uses it: the event manager, plus the deletion of sent entries.
    /// </summary>
    public interface IDBKioskEventManager : IDBEventManager
    {
        void DeleteEventLogEntry(int eventLogId);

        void DeleteEventLogEntry(DateTime dateTime);

        void DeleteTraffic(int kioskTrafficId);

        void DeleteTraffic(DateTime dateTime);
    }
}
