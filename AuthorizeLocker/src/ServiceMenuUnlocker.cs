using System;
using Interfaces.Authorizer;

namespace AuthorizeLocker
{
    /// <summary>
    /// A service-menu unlock read back from the event log.
    /// </summary>
    public class ServiceMenuUnlocker : IUnlock
    {
        public ServiceMenuUnlocker(DateTime timeOccured, int duration)
        {
            TimeOccured = timeOccured;
            Duration = duration;
        }

        public DateTime TimeOccured { get; }

        public int Duration { get; }
    }
}
