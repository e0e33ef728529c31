using System;

namespace Interfaces.Modules
{
    /// <summary>
    /// Sends the event log to the server.
    /// </summary>
    public interface IEventsSender : IInitializable, IDisposable
    {
        void ForceSendEventsToServer();
    }
}
