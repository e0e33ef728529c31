/*
 * Stored authorization data: counts failed attempts since a given time, saves attempts, and
 * creates and reads locks and unlocks.
 */
using Interfaces.Authorizer;
using System;

namespace Interfaces.DB
{
    public interface IDBAuthorizeManager
    {
        int GetFailedAttempts(DateTime lookFrom);

        IUnlock GetLastUnlocker();

        ILock GetLastLocker();

        void SaveAttempt(string binData);

        void CreateLock(int number);

        void CreateUnlock(int duration);
    }
}
