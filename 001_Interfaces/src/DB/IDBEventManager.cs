namespace Interfaces.DB
{
    public interface IDBEventManager
    {
        void AddToEventLog(Interfaces.Event.EventSource eventSource, Interfaces.Event.EventCode eventCode, string binData = null);

        /// <summary>
        /// The source's newest event, of the given code when one is given; null when there is none.
        /// </summary>
        Garvifen.BusinessObjects.Event.EventLog GetLastEvent(Interfaces.Event.EventSource eventSource, Interfaces.Event.EventCode? eventCode = null);
    }
}
