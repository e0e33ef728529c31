using System;

namespace Interfaces.Authorizer
{
    /// <summary>
    /// A lock of the service menu after failed log-ins (event KSO_AUTH_LOCKER_MSG_LOCK_LAUNCH).
    /// </summary>
    public interface ILock
    {
        DateTime TimeOccured { get; }

        /// <summary>
        /// The number the lock was created with (CreateLock).
        /// </summary>
        int Number { get; }
    }
}
