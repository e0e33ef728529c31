using System;

namespace Interfaces.Authorizer
{
    /// <summary>
    /// An unlock of the service menu (event KSO_AUTH_LOCKER_MSG_UNLOCK).
    /// </summary>
    public interface IUnlock
    {
        DateTime TimeOccured { get; }

        /// <summary>
        /// The duration the unlock was created with (CreateUnlock).
        /// </summary>
        int Duration { get; }
    }
}
