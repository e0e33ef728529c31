using System;
using Interfaces.Authorizer;

namespace AuthorizeLocker
{
    /// <summary>
    /// A service-menu lock read back from the event log.
    /// </summary>
    public class ServiceMenuLocker : ILock
    {
        public ServiceMenuLocker(DateTime timeOccured, int number)
        {
            TimeOccured = timeOccured;
            Number = number;
        }

        public DateTime TimeOccured { get; }

        public int Number { get; }
    }
}
