using System;

namespace Interfaces.Authorizer
{
    /// <summary>
    /// Guards the service-menu log-in: failed attempts lock it for a while, a remote unlock lifts the lock.
    /// </summary>
    public interface IAuthorizer
    {
        /// <summary>
        /// True while a remote unlock (CreateUnlock) is in force.
        /// </summary>
        bool IsUnlocked { get; }

        /// <summary>
        /// Until when the current lock lasts (meaningful while IsLoginLocked).
        /// </summary>
        DateTime BlockedTo { get; }

        bool IsLoginLocked();

        /// <summary>
        /// Runs the check unless the log-in is locked; a failed check is counted against login, and enough of them lock.
        /// </summary>
        bool Login(Func<bool> authenticate, string login);
    }
}
