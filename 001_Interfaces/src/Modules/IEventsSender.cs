namespace Interfaces.Modules
{
    /// <summary>
    /// Sends the event log to the server.
    /// </summary>
    public interface IEventsSender
    {
        void ForceSendEventsToServer();
    }
}
